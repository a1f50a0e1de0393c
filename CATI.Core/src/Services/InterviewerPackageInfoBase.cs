/*
 * Abstract package-info base that requires a key-value storage at construction, reports its store
 * as a web link, and leaves the link property for subclasses to supply.
 */
using System;
using GarmeRia.Device.Services;
using GarmeRia.KeyValueStorage.Common;
using CATI.Core.Models;

namespace CATI.Core.Services
{
	public abstract class InterviewerPackageInfoBase : PackageInfoBase
	{
		public const string APP_UPDATE_ID = "cati";

		readonly IKeyValueStorage _keyValueStorage;

		public abstract string QuaviVioLink { get; }

		/// <summary>
		/// The store is always reported as a web link.
		/// </summary>
		public string Store => StoreEnum.Weblink.ToString();

		public InterviewerPackageInfoBase(IKeyValueStorage keyValueStorage)
		{
			// Passing a null storage throws ArgumentNullException, so no subclass can be built
			// without one.
			_keyValueStorage = keyValueStorage ?? throw new ArgumentNullException(nameof(keyValueStorage));
		}
	}
}
