/*
 * Store sources; Unknown comes first, so it is the default value zero.
 */
namespace CATI.Core.Models
{
    public enum StoreEnum
    {
        Unknown,
        Weblink,
        PlayStore,
        GalaxyStore,
        AmazonStore
    }
}
