using GarmeRia.Package.Translator;
using GarmeRia.Package.TranslatorFamilyLocalizations;
using System;
using System.Collections.Generic;

namespace GarmeRia.Package.TranslatorFamilyLocalizations.Models
{
  /// <summary>
  /// All the current cached data from the last request
  /// </summary>
  public class TranslationData
  {
    public DateTime Updated { get; set; }

    public string Current { get; set; }

    /// <summary>
    /// Laid out to match what the database export writes to the file named SAVE_FILE_NAME.
    /// </summary>
    public IList<Language> Supported { get; set; }

    public IDictionary<string, IDictionary<string, string>> Translations { get; set; }
  }
}
