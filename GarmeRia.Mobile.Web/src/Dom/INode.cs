namespace GarmeRia.Mobile.Web.Dom
{
    /// <summary>
    /// A piece of content that replaces a named part of a hybrid web page.
    /// </summary>
    public interface INode
    {
    }
}
