/*
 * Bundles the user, locale and output format flags that go with a request.
 */
namespace CvEntitiesMsg
{
    public class ProcessingInstructionInfo
    {
        public UserEntity user;
        public LocaleEntity locale;
        public PIOutputFormatFlags formatFlags;
    }
}
