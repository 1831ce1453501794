/*
 * Abstract base for the control-parameter data contracts declared in this namespace. The KnownType
 * list lets DataContractSerializer accept a subclass where this base type is declared, so a new
 * subclass must be added to that list or serialization of it fails.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Provides a base class for control parameters to which generic helper
    ///   APIs may be applied.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    [KnownType(typeof(CheckAccessParameters))]
    [KnownType(typeof(ConfigureDriverHostParameters))]
    [KnownType(typeof(QueryDriverParameters))]
    [KnownType(typeof(QueryHealthParameters))]
    [KnownType(typeof(QueryObjectSecurityParameters))]
    [KnownType(typeof(StartDriverParameters))]
    [KnownType(typeof(StopDriverParameters))]
    [KnownType(typeof(UpdateDriverParameters))]
    [KnownType(typeof(UpdateObjectSecurityParameters))]
    [SuppressMessage("Microsoft.Usage", "CA2240", Justification = "Generated")]
    public abstract class ControlServerParameters
    {
        #region Constructor

        /// <summary>
        /// Only subclasses can call this empty protected constructor. DataContractSerializer does
        /// not run constructors when it deserializes, so setup placed here would be skipped for
        /// received messages.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Message Contract")]
        [SuppressMessage("Microsoft.Usage", "CA2214", Justification = "Generated")]
        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Message Contract")]
        protected ControlServerParameters()
        { }
        #endregion
    }
}
