using System;

namespace GarmeRia.Mobile.Web.Dom
{
    /// <summary>
    /// Content made each time it is needed, by DynamicFunction.
    /// </summary>
    public class DynamicData : INode
    {
        /// <summary>
        /// Makes the content.
        /// </summary>
        public Func<string> DynamicFunction { get; set; }
    }
}
