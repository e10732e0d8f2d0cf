// Stand-in for the total-station SDK's driver management (Brimeto.Ssi.DriverManagement): finds drivers in an assembly by reflection.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Brimeto.Ssi.DriverManagement
{
    /// <summary>
    /// Who the application is.
    /// </summary>
    public interface IIsvDetails
    {
    }

    public interface IDriverManager
    {
        /// <summary>
        /// Registers every driver type of the assembly; returns none when the assembly was registered before.
        /// </summary>
        IDriverInformation[] RegisterDriverAssembly(Assembly assembly);
        IList<IDriverInformation> ListAvailableDrivers();
        IDriver CreateDriver(IDriverInformation driverInformation);
    }

    public class InvalidDriverException : Exception
    {
        public InvalidDriverException(string message) : base(message) { }
    }

    public class DriverManager : IDriverManager
    {
        private readonly List<Assembly> _assemblies = new List<Assembly>();
        private readonly List<DriverInformation> _drivers = new List<DriverInformation>();

        public DriverManager(IIsvDetails isvDetails)
        {
        }

        public IDriverInformation[] RegisterDriverAssembly(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");
            if (_assemblies.Contains(assembly))
                return new IDriverInformation[0];
            _assemblies.Add(assembly);

            // A driver is a public class with a parameterless constructor that implements IDriver;
            // its [DisplayName] names it.
            DriverInformation[] found = assembly.GetExportedTypes()
                .Where(t => typeof(IDriver).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => new DriverInformation(t))
                .ToArray();
            _drivers.AddRange(found);
            return found;
        }

        public IList<IDriverInformation> ListAvailableDrivers()
        {
            return _drivers.Cast<IDriverInformation>().ToList();
        }

        public IDriver CreateDriver(IDriverInformation driverInformation)
        {
            DriverInformation info = driverInformation as DriverInformation;
            if (info == null || !_drivers.Contains(info))
                throw new InvalidDriverException("The driver was not registered with this driver manager.");
            return (IDriver)Activator.CreateInstance(info.DriverType);
        }

        private class DriverInformation : IDriverInformation
        {
            public DriverInformation(Type driverType)
            {
                DriverType = driverType;
                DisplayNameAttribute name = (DisplayNameAttribute)Attribute.GetCustomAttribute(driverType, typeof(DisplayNameAttribute));
                DisplayName = name != null ? name.DisplayName : driverType.FullName;
            }

            public Type DriverType { get; }
            public string DisplayName { get; }
        }
    }
}
