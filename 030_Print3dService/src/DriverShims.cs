/*
 * Answers capability questions about a Driver from its Id and, for detaching, from its parsed
 * Version. CanGetPrintDetails returns true only for the four ids in the first group of fields.
 * CanDetachDeviceProperly checks three groups of ids, each with a version range in which it
 * returns false; versions outside that range, and ids in no group, return true. The ids are fixed
 * static readonly Guids, and some fields reuse another field's Guid, so one id can match several
 * names.
 */
using System;
using Nordeno.TelemetryServices.Tracking;

namespace Print3dService
{
    static class DriverShims
    {
        public static bool CanGetPrintDetails(Guid driverId)
        {
            if (driverId == ConceptLaser_1_0_1003_x32
                || driverId == ConceptLaser_1_0_1003_x64
                || driverId == ConceptLaser_1_0_1146_x32
                || driverId == ConceptLaser_1_0_1146_x64)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Delegates to the Guid overload, so the driver's Version plays no part in this answer.
        /// </summary>
        public static bool CanGetPrintDetails(Driver driver)
        {
            return CanGetPrintDetails(driver.Id);
        }

        public static bool CanDetachDeviceProperly(this Driver driver)
        {
            // The version is parsed before any id check, so a null or malformed Version string
            // throws even for an id that belongs to no group and would otherwise return true.
            var driverVersion = Version.Parse(driver.Version);

            if (driver.Id == Michelin_1_x_x32
                || driver.Id == Michelin_1_x_x64
                || driver.Id == Michelin_2_x_x32
                || driver.Id == Michelin_2_x_x64)
            {
                if ((driverVersion >= new Version(1, 1, 1, 0)) && (driverVersion <= new Version(2, 1, 53, 0)))
                {
                    return false;
                }

                return true;
            }

            if (driver.Id == Renishaw_1_0_x32
                || driver.Id == Renishaw_1_0_x64
                || driver.Id == Renishaw_1_1_x32
                || driver.Id == Renishaw_1_1_x64
                || driver.Id == Renishaw_1_2_x32
                || driver.Id == Renishaw_1_2_x64)
            {
                if (driverVersion <= new Version(1, 2, 50, 0))
                {
                    return false;
                }

                return true;
            }

            if (driver.Id == SLM_1_1_x32
                || driver.Id == SLM_1_1_x64
                || driver.Id == SLM_2_0_x32
                || driver.Id == SLM_2_0_x64
                || driver.Id == SLM_2_1_x32
                || driver.Id == SLM_2_1_x64
                || driver.Id == SLM_2_2_x32
                || driver.Id == SLM_2_2_x64
                || driver.Id == SLM_3_0_x32
                || driver.Id == SLM_3_0_x64)
            {
                if ((driverVersion >= new Version(1, 1, 8, 0)) && (driverVersion <= new Version(3, 0, 2, 0)))
                {
                    return false;
                }

                return true;
            }

            // An id in none of the three groups returns true, whatever its version.
            return true;
        }

        private static readonly Guid ConceptLaser_1_0_1003_x32 = new Guid("832EF13C-7D86-4FD7-92DD-7DD8F71B82C6");
        private static readonly Guid ConceptLaser_1_0_1003_x64 = new Guid("30ECC5F8-7FF3-4E6C-807C-0F4FDA2C9774");
        private static readonly Guid ConceptLaser_1_0_1146_x32 = new Guid("539C3008-A8DA-402F-BE80-D5B2C051937A");
        private static readonly Guid ConceptLaser_1_0_1146_x64 = new Guid("9307D028-33E0-40EE-AE56-EA2A9F63D5E2");

        private static readonly Guid Michelin_1_x_x32          = new Guid("31C10FD6-9490-43FB-B9B5-88A9ADAD4844");
        private static readonly Guid Michelin_1_x_x64          = new Guid("89DFE64E-852C-4928-A22D-8555E72DF4F2");
        private static readonly Guid Michelin_2_x_x32          = new Guid("5DBB1BB9-3227-43CC-AC6E-16FA729A03D0");
        private static readonly Guid Michelin_2_x_x64          = new Guid("6C6B9780-48FD-482E-899A-92A7CC886B41");

        private static readonly Guid Renishaw_1_0_x32          = new Guid("21B518EA-F006-4FC7-85EF-916ACC2A2A4E");
        private static readonly Guid Renishaw_1_0_x64          = new Guid("DE68E147-2FF6-48A2-9EF3-99795CBC2056");
        private static readonly Guid Renishaw_1_1_x32          = new Guid("33378056-FF02-4235-9D1F-89187B9B9287");
        private static readonly Guid Renishaw_1_1_x64          = new Guid("276806EC-9D69-45DE-A18C-C6E454946739");
        /// <summary>
        /// These reuse the Guids of the two fields above, so matching them in the checks adds no
        /// new ids.
        /// </summary>
        private static readonly Guid Renishaw_1_2_x32          = Renishaw_1_1_x32; // same for version 1.1 and 1.2
        private static readonly Guid Renishaw_1_2_x64          = Renishaw_1_1_x64; // same for version 1.1 and 1.2

        private static readonly Guid SLM_1_1_x32               = new Guid("1CCB2742-61F0-44AB-B4B3-ACBDF1CF5BB4");
        private static readonly Guid SLM_1_1_x64               = new Guid("4691F1D3-D8EC-4974-BBD3-1C504282F29A");
        private static readonly Guid SLM_2_0_x32               = new Guid("86A9D221-8EA5-48E4-AE37-BFC303F75570");
        private static readonly Guid SLM_2_0_x64               = new Guid("46BB5EDA-A58C-4B6A-99A4-D537EE2AD249");
        /// <summary>
        /// Like the aliases above, these and the two at the end of the list repeat earlier Guids,
        /// so each group matches fewer distinct ids than it has names.
        /// </summary>
        private static readonly Guid SLM_2_1_x32               = SLM_2_0_x32; // same for version 2.0 and 2.1
        private static readonly Guid SLM_2_1_x64               = SLM_2_0_x64; // same for version 2.0 and 2.1
        private static readonly Guid SLM_2_2_x32               = new Guid("CDBF6F59-7C69-46B1-85B0-FACCC8894AD1");
        private static readonly Guid SLM_2_2_x64               = new Guid("1EB6945B-AB4F-4684-A19D-4D1A6E9AB9C1");
        private static readonly Guid SLM_3_0_x32               = SLM_2_2_x32; // same for version 2.2 and 3.0
        private static readonly Guid SLM_3_0_x64               = SLM_2_2_x64; // same for version 2.2 and 3.0

    } // DriverShims
} // Print3dService
