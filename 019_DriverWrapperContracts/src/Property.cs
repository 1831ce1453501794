/*
 * Name and value pair used for output properties and property-change notifications.
 */
namespace DriverWrapperContracts
{
    using Nordeno.Security;

    public struct Property
    {
        [InsecureString]
        public string Name { get; set; }

        [InsecureString]
        public object Value { get; set; }
    }
}
