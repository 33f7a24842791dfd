/*
 * One switch, false by default, for including VM pseudo subclients.
 */
namespace AppMsg
{
    public class ExtendedSubClientFilter
    {
        public bool includeVMPseudoSubclients;
    }
}
