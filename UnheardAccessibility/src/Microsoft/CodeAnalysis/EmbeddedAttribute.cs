/*
 * Declares an empty internal attribute class whose only member is a parameterless constructor, so
 * it carries no data.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute() { }
    }
}
