/*
 * One status metadata entry, with its name, type and value all held as strings.
 */
using System;
using Newtonsoft.Json;

namespace CATI.Core.Models
{
    public class BillingTransactionStatusMetadata
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
