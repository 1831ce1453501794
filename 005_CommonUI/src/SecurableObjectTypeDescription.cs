/*
 * Describes one inheritance target shown by the editor. Its three flags select an inherit
 * combination, and GenericMapping maps generic rights for ACEs with that combination.
 */
namespace CommonUI
{
    using System;
    using System.Security.AccessControl;

    public struct SecurableObjectTypeDescription
    {
        public Guid TypeId { get; set; }
        public string Name { get; set; }
        public bool IsObject { get; set; }
        public bool IsContainer { get; set; }
        public bool IsInheritableOnly { get; set; }
        public Nordeno.Security.GenericMapping GenericMapping { get; set; }
    }
}
