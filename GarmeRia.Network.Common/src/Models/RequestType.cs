namespace GarmeRia.Network.Common.Models
{
    /// <summary>
    /// How a request is sent. The upper-case and purpose names are other names for the same verbs:
    /// reads go as GET, uploads and submissions as POST.
    /// </summary>
    public enum RequestType
    {
        Get,
        Post,
        PostRaw,
        Put,
        GET = Get,
        POST = Post,
        DataRead = Get,
        NetUpload = Post,
        Upload = Post,
        BackgroundSubmission = Post,
    }
}
