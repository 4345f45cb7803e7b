using System.Collections.Generic;
using Braverel.SysUtils;

namespace GarlaTix.External
{
	/// <summary>
	/// Provides access method to allow external programs (e.g. .NET scripting) to create BRAVEREL objects (e.g. drivers).
	/// </summary>
	public static class pBRAVERELFactory
	{
		/// <summary>
		/// Returns a new instance of <see cref="GarlaTix.BRAVEREL.BRAVERELInfoDriver" />.
		/// </summary>
		/// <param name="name_">CSI name of this driver, i.e. typically "INFO_DRIVER_001"</param>
		/// <param name="number_">CSI number of this driver.</param>
		/// <returns>In a .Net script this method can be called like this: <c>INFO_DRIVER_001 = GarlaTix.External.pBRAVERELFactory.IDFactory("INFO_DRIVER_001", 1);</c></returns>
		public static BRAVEREL.BRAVERELInfoDriver IDFactory(string name_, uint number_)
						
		{
			// Each call builds a new driver, so a script that calls it twice gets two separate
			// objects for the same CSI name.
			return new GarlaTix.BRAVEREL.BRAVERELInfoDriver(name_, number_);
		}

        /// <summary>
        /// Returns a new instance of <see cref="GarlaTix.BRAVEREL.BRAVERELResilentInfoDriver" />.
        /// </summary>
        /// <param name="name_">CSI name of this driver, i.e. typically "INFO_DRIVER_001_MON"</param>
        /// <param name="number_">CSI number of this driver.</param>
        /// <param name="hostDriverConnected_">If you know your host driver is connected, this is sensible value to initialse to ensure code does not try to reconnect whilst you access/checking before it has connected</param>
        /// <returns>In a .Net script this method can be called like this: <c>MYHOST_MON = GarlaTix.External.pBRAVERELFactory.ResilientIDFactory("MYHOST_MON", 500);</c></returns>
        public static BRAVEREL.BRAVERELResilentInfoDriver ResilientIDFactory(string name_, uint number_, bool hostDriverConnected_ = false)
        {
            // The connected flag defaults to false, which leaves the driver free to try to
            // reconnect until it sees its host.
            return new GarlaTix.BRAVEREL.BRAVERELResilentInfoDriver(name_, number_, hostDriverConnected_);
        }

		/// <summary>
		/// Returns a new instance of <see cref="GarlaTix.BRAVEREL.BRAVERELCsi" />.
		/// </summary>
		/// <param name="name_">CSI name of object to get CSI reference about, i.e. typically "INFO_DRIVER_001"</param>
		/// <returns>In a .Net script this method can be called like this: <c>INFO_DRIVER_001.CSI = GarlaTix.External.pBRAVERELFactory.CSIFactory("INFO_DRIVER_001");</c></returns>
		public static BRAVEREL.BRAVERELCsi CSIFactory(string name_)
		{
			// Gives a new CSI object for the name on every call; nothing is cached here.
			return new GarlaTix.BRAVEREL.BRAVERELCsi(name_);
		}

		/// <summary>
		/// Returns a new instance of <see cref="GarlaTix.BRAVEREL.BRAVERELGenericRouterDriver" />.
		/// </summary>
		/// <param name="name_">CSI name of this driver, i.e. typically "GENERIC_ROUTER_001"</param>
		/// <param name="number_">CSI number of this driver.</param>
		/// <param name="size_">Size of router (number of sources and destinations).</param>
		/// <param name="allowNegativeSourcesAndDestinations_">Allow GR to span off negative source and destinations.</param>
		/// <returns>In a .Net script this method can be called like this: <c>GENERIC_ROUTER_001 = GarlaTix.External.pBRAVERELFactory.GRDFactory("GENERIC_ROUTER_001", 1, 1024);</c></returns>
		public static BRAVEREL.BRAVERELGenericRouterDriver GRDFactory(string name_, uint number_, uint size_, bool allowNegativeSourcesAndDestinations_ = false)
		{
			// Negative sources and destinations stay off unless the caller asks for them.
			return new GarlaTix.BRAVEREL.BRAVERELGenericRouterDriver(name_, number_, size_, allowNegativeSourcesAndDestinations_);
		}

		/// <summary>
		/// Allows external code to read fields in the NativeMethods class, such as the Info Driver and Workstation ID constants.
		/// </summary>
		/// <param name="fieldName_">Field name in the NativeMethods class.</param>
		/// <returns>Requested field value, or -1 if it does not exist.</returns>
		public static int GetNativeMethodField(string fieldName_)
		{
           
            // A missing field comes back as null and becomes -1, so a real constant whose value is
            // -1 cannot be told apart from a missing name.
            return (int?)ClassFieldReflector.GetValue(typeof(BRAVEREL.NativeMethods), fieldName_)??-1;          
        }

        /// <summary>
        /// Gets all the BRAVEREL native method constants available.
        /// </summary>
        /// <returns>A dictionary containing the field names and numbers available.</returns>
        public static Dictionary<string, int> GetNativeMethodFields()
        {
            var result = new Dictionary<string, int>();

            // Only int-valued fields are kept; fields of any other type are skipped without error.
            foreach (var prop in ClassFieldReflector.GetAllValues(typeof(BRAVEREL.NativeMethods)))
            {
                if (prop.Value is int)
                {
                    // Add throws on a duplicate key, so this relies on the reflector giving each
                    // field name once.
                    result.Add(prop.Key, (int)prop.Value);
                }
            }

            return result;
        }
	}
}
