/*
 * Immutable endpoint entry pairing an integer id with display text and an optional URI, which is
 * null when omitted.
 */
using System;

namespace CATI.Core.UI.Pages.Settings
{
    public class EndpointItem
    {
        public EndpointItem(int id, string display, string uri = null)
        {
            Id = id;
            Display = display;
            Uri = uri;
        }

        public int Id { get; }

        public string Display { get; }

        public string Uri { get; }
    }
}
