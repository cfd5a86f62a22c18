/*
 * Context values that GetException puts into the activity error messages it throws.
 */
namespace AutoMate.Plugins.ActiveDirectory.Runtime
{
    public class ErrorArgs
    {
        public string Name { get; set; }
        public string Filter { get; set; }
        public string Ldap { get; set; }
    }
}
