/*
 * Declares a contract requiring implementers to provide a parameterless Release method.
 */
namespace Z_XiakePre_Pllugin.Design
{
    public interface ISingleton
    {
        void Release();
    }
}
