using System.Collections.Generic;
using GarmeRia.Core.Package;
using GarmeRia.InversionOfControl.Common;
using Package.Plugins;

namespace CATI.Core
{
    /// <summary>
    /// Host package entry point for this module. It declares no dependencies and builds no
    /// sub-packages, so registration adds only this package itself.
    /// </summary>
    public class CatiPackage : IPackage, IPackageConstructable
    {
        #region Lifecycle

        /// <summary>
        /// This constructor is so that the index construction can construct. The index construction needs to know
        /// whether the package being added is an IPackageConstructable before it can decide which constructor to use.
        /// 
        /// As a result, all packages that implement the IPackageConstructable MUST have a default constructor.
        /// </summary>
        public CatiPackage()
        {
        }

        /// <summary>
        /// This constructor is used to build of the instance of the package AFTER the package has been assembled by
        /// the builder.
        /// Such as :- resolve all the dependencies with regards to the IoC Container
        ///         :- Create the instances of all the sub packages 
        /// </summary>
        /// <param name="iocContainerDependencies"></param>
        public CatiPackage(IIoCContainerFacade iocContainerDependencies)
        {
        }

        #endregion

        #region Implementation of IPackage

        public List<IPackageDependency> Dependencies
        {
            get
            {
                // A new empty list is returned on every read, so callers may add to it without
                // affecting later reads.
                var returnDependencies = new List<IPackageDependency>();

                return returnDependencies;
            }
        }

        #endregion

        #region Implementation of IPackageConstructable

        /// <summary>
        /// The instance made by the default constructor acts only as a factory here. The container
        /// is passed on, though the receiving constructor currently ignores it.
        /// </summary>
        public IPackage Construct(IIoCContainerFacade iocContainerDependencies)
        {
            return new CatiPackage(iocContainerDependencies);
        }

        #endregion

        #region Implementation of IPackageCreator

        public List<IPackage> GetPackagesToBuild()
        {
            // Returning an empty list means the builder has no sub-packages to create under this
            // one.
            var returnPackages = new List<IPackage>();

            return returnPackages;
        }

        #endregion
    }
}
