/*
 * Binder that receives an EZData Context directly through SetContext.
 */
using EZData;

public interface IDirectBinder
{
    void SetContext(Context ctx);
}
