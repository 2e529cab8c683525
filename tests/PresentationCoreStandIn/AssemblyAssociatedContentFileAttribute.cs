namespace System.Windows.Resources
{
    /// <summary>
    /// The attribute the build puts on the client assembly for its content file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AssemblyAssociatedContentFileAttribute : Attribute
    {
        public AssemblyAssociatedContentFileAttribute(string relativeContentFilePath)
        {
        }
    }
}
