/*
 * Message class that declares no fields, so instances carry no data.
 */
namespace ApiMsg
{
    public class EdgeActivity
    {
    }
}
