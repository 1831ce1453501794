using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents a control result.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    [KnownType(typeof(CheckAccessResult))]
    [KnownType(typeof(ConfigureDriverHostResult))]
    [KnownType(typeof(QueryDriverResult))]
    [KnownType(typeof(QueryHealthResult))]
    [KnownType(typeof(QueryObjectSecurityResult))]
    public class ControlServerResult
    {
        #region Constants
        /// <summary>
        ///   Gets an empty instance of the <see cref="ControlServerResult" /> class.
        /// </summary>
        /// <value>An empty instance of the <see cref="ControlServerResult" /> class.</value>
        /// <filterpriority>2</filterpriority>
        [SuppressMessage("Microsoft.Performance", "CA1802", Justification = "Generated")]
        public static readonly ControlServerResult Empty = new ControlServerResult();
        #endregion

        #region Constructor
        /// <summary>
        /// This class is concrete, unlike the parameter bases, so it stands as a result with no
        /// payload and backs the shared Empty instance. The serializer does not call this
        /// constructor on received results, so any initialization here would apply only to results
        /// created locally.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214", Justification = "Generated")]
        public ControlServerResult()
        { }
        #endregion
    }
}
