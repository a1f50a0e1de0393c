/*
 * SQLite table mappings for the local translation cache: one row per language keyed by its
 * culture, and one row per translated string identified by culture, group and key.
 */
using GarmeRia.Package.Translator;
using SQLite;

namespace GarmeRia.Package.TranslatorFamilyLocalizations.Models
{
  [Table("languages")]
  public class LanguageRecord : Language
  {
    public const string TABLE = "languages";

    /// <summary>
    /// Reads and writes Culture, so the culture string is this table's primary key.
    /// </summary>
    [PrimaryKey, Column("Id")]
    public new string Id { get => Culture; set { Culture = value; } }

    public LanguageRecord() : base() { }
    public LanguageRecord(Language l) : base(l) { }
  }

  [Table("translations")]
  public class TranslationRecord
  {
    public const string TABLE = "translations";

    [PrimaryKey, AutoIncrement, Column("id")]
    public int? Id { get; set; }
    public string Culture { get; set; }
    public string Group { get; set; }
    public string Key { get; set; }
    public string Translation { get; set; }

    [Ignore]
    public string GroupAndKey => Group + "." + Key;
  }
}
