/*
 * Request and response types for the two server calls the translator makes.
 * RequestFamilyLocalizations carries an app name plus optional since and cache parameters, and can
 * turn them into a gRPC message. Its reply maps each culture to its key/translation pairs.
 * RequestSupportedLanguages builds a REST path from the application key, and its response parses
 * the JSON body itself into a list of languages.
 */
using System;
using System.IO;
using System.Net.Http;
using GarmeRia.Network.Common.Models;
using GarmeRia.Network.Common.Services;
using GarmeRia.Package.Translator;

namespace GarmeRia.Package.TranslatorFamilyLocalizations.Network
{
  /// <summary>
  /// Creates a request to get the family level localizations from the datastore
  /// <para>GET API: {domain}/api/config/localizations/family/{app}?since={yyyy-MM-dd H:mm:ss}</para>
  /// </summary>
  public class RequestFamilyLocalizations : Request<ResponseFamilyLocalizations>
  {
    public static readonly RequestType TYPE = RequestType.Get;
    public static readonly string PATH = "api/config/localizations/family";
    public static readonly int TIMEOUT = 60000; // 1 minute timeout

    private string _app;

    public RequestFamilyLocalizations(string app, DateTime? since = null, bool cache = true)
      : base(TYPE, PATH, TIMEOUT)
    {
      // The app name becomes the last path segment and the gRPC Application field, so it is
      // required.
      _app = app ?? throw new System.ArgumentNullException(nameof(app));
      // since is only added when a value is given, and GetGrpcMessage then leaves Since unset; the
      // time is sent as text with the hour unpadded.
      if (since != null)
        AddParameter("since", since.Value.ToString("yyyy-MM-dd H:mm:ss"));
      AddParameter("chache", cache);
    }

    public override string Path => PATH + "/" + _app;

    public override Google.Protobuf.IMessage GetGrpcMessage()
    {
      var g = new QuaviVio.MobileWeb.gRPCService.LocalizationsModelRequest();
      g.Application = _app;
      // Parameters are read back from the base request, so the gRPC message carries the same
      // values the query parameters hold.
      var since = GetParameter("since");
      if(since != null)
        g.Since = (string)since;
      // The unconditional cast relies on the constructor always adding "chache" as a bool.
      g.Cache = (bool)GetParameter("chache");
      return g;
    }
  }

  /// <summary>
  /// Translations for LocalizationsModelResponse
  /// </summary>
  public class ResponseFamilyLocalizations : Response
  {
    public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> Resources { get; set; }
  }

  /// <summary>
  /// Creates a request to get the ISO 639-1 language codes and other supported languages from the datastore
  /// <para>GET API: {domain}/api/config/language/{app}</para>
  /// </summary>
  public class RequestSupportedLanguages : Request<ResponseSupportedLanguages>
  {
    public static readonly RequestType TYPE = RequestType.Get;
    public static readonly string PATH = "api/config/language";
    public static readonly int TIMEOUT = 60000; // 1 minute timeout

    private string _app;

    public RequestSupportedLanguages(INetworkSettings networkSettings) : base(TYPE, PATH, TIMEOUT)
    {
      this.RequiredParameter(networkSettings?.ApplicationKey, "networkSettings.Application.", "Path is not set correctly in base constructor");
      // After the check above, the application key forms the last path segment.
      _app = networkSettings.ApplicationKey;
    }

    public override string Path => base.Path + "/" + _app;
  }

  /// <summary>
  /// Translations for LanguagesResponse
  /// </summary>
  public class ResponseSupportedLanguages : ResponseSelfParse
  {
    public System.Collections.Generic.List<Language> List { get; private set; }

    public override bool ParseResponse(int httpCode, string body)
    {
      this.HttpCode = httpCode;
      // The whole body is read as a JSON array of languages; HttpCode is stored before parsing.
      this.List = NewtonSoft.JsonSerializer.Deserialize<System.Collections.Generic.List<Language>>(body);
      return true;
    }
  }
}
