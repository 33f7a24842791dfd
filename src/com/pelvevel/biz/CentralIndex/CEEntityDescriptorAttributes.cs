/*
 * Descriptor attributes of a central index entity; CECE_File is the only member, with value 0.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public enum CEEntityDescriptorAttributes
    {
        CECE_File
    }
}
