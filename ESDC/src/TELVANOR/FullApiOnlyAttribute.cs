namespace TELVANOR
{
    // marks an action that the Swagger document shows only when EnableAPIFull:Enable is set
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class FullApiOnlyAttribute : Attribute
    {
    }
}
