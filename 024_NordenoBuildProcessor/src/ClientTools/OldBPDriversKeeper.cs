/*
 * Loads the embedded BPDatabase.xml resource once into an OldBPDriversDataContainer and shares it
 * through a lazily created singleton; GetLevel in DriverCapabilitiesQuery searches its driver list
 * to decide whether a driver is emulated.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Nordeno.BuildProcessor.ClientTools
{
    /// <summary>
    /// This class is a container for old build processors data  
    /// that is defined from the BPDatabase.xml file, which is embedded in ClientTools.
    /// </summary>
    class OldBPDriversKeeper
    {
        static object _locker = new object();
        static OldBPDriversKeeper _instance = null;

        public OldBPDriversDataContainer OldBPDriversDataContainer { get; private set; }

        public static OldBPDriversKeeper Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        // double-checked lock
                        if (_instance == null)
                        {
                            _instance = new OldBPDriversKeeper();
                        }
                    }
                }

                return _instance;
            }
        }

        OldBPDriversKeeper()
        {
            Assembly currAssambly = Assembly.GetAssembly(GetType());

            // First throws InvalidOperationException when no manifest resource name ends with
            // BPDatabase.xml, matched ignoring case, and that exception surfaces from the first
            // Instance access.
            string resName = currAssambly.GetManifestResourceNames().First(n => n.EndsWith("BPDatabase.xml", StringComparison.OrdinalIgnoreCase));

            Stream OldBPDriverStream = currAssambly.GetManifestResourceStream(resName);
            this.OldBPDriversDataContainer = XmlIO.LoadObjectFromStream<OldBPDriversDataContainer>(OldBPDriverStream);
        }
    }
}
