/*
 * Lists configuration property kinds numbered implicitly from 0, so ApClFSInfoAndContentIndexing
 * is the default value.
 */
namespace CVInfoRetrievalService.DataContract
{
    public enum ConfigPropertyType
    {
        ApClFSInfoAndContentIndexing,
        ApClUpdateProperty,
        ConfigProperty,
        CoreProperty,
        DirectFactoryProperty,
        ROOT_PROPERTY,
        USER_PROPERTY,
        UpdateHandler
    }
}
