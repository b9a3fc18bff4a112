// Stand-in for WixToolset.BootstrapperApplicationApi's BootstrapperApplicationData (no registry here
// serves the package): reads the bundle's packages from BootstrapperApplicationData.xml beside the
// program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WixToolset.BootstrapperApplicationApi
{
    public interface IPackageInfo
    {
        string Id { get; }
        string DisplayName { get; }
    }

    public interface IBundleInfo
    {
        IDictionary<string, IPackageInfo> Packages { get; }
    }

    public class BootstrapperApplicationData
    {
        public BootstrapperApplicationData()
        {
            var document = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "BootstrapperApplicationData.xml"));
            Bundle = new BundleInfo
            {
                Packages = document.Descendants()
                    .Where(e => e.Name.LocalName == "WixPackageProperties")
                    .Select(e => new PackageInfo { Id = (string)e.Attribute("Package"), DisplayName = (string)e.Attribute("DisplayName") })
                    .ToDictionary(p => p.Id, p => (IPackageInfo)p),
            };
        }

        public IBundleInfo Bundle { get; }

        private class BundleInfo : IBundleInfo
        {
            public IDictionary<string, IPackageInfo> Packages { get; set; }
        }

        private class PackageInfo : IPackageInfo
        {
            public string Id { get; set; }
            public string DisplayName { get; set; }
        }
    }
}
