/*
 * Supplies fixed DOM overrides to the survey package by key. The footer is replaced by an HTML
 * template read as an asset, and translationData by an empty dynamic-data node. Call HasOverride
 * first, because LoadOverride indexes the dictionary directly and throws KeyNotFoundException for
 * any other key.
 */
using System.Collections.Generic;

namespace CATI.Core.Services
{
#pragma warning disable CS8618
#pragma warning disable CS8625
    public class SurveyInterfaceInjector : GarmeRia.Package.Survey.Services.IDomInterfaceInjector
    {
        private readonly System.Collections.Generic.Dictionary<string, GarmeRia.Mobile.Web.Dom.INode> _overrides;
        
        public SurveyInterfaceInjector()
        {
            // Keys use the default string comparer, so they match exactly and case-sensitively.
            _overrides = new Dictionary<string, GarmeRia.Mobile.Web.Dom.INode>()
            {
                { "footer", new GarmeRia.Mobile.Web.Dom.RawFile()
                    {
                        InputSource = GarmeRia.Mobile.Web.Models.FileInputSource.Asset,
                        Path = "CATI.Core.Resources.Templates.custom-footer.html"
                    }
                },
                { "translationData", new GarmeRia.Mobile.Web.Dom.DynamicData(){}}
            };
        }
        
        public bool HasOverride(string key)
        {
            return _overrides.ContainsKey(key);
        }

        public GarmeRia.Mobile.Web.Dom.INode LoadOverride(string key)
        {
            return _overrides[key];
        }
    }
#pragma warning restore CS8618
#pragma warning restore CS8625
}
