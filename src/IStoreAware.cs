/*
 * Hook run on an implementer after it has been loaded from a store.
 */
namespace VALMELOR.Logical;

public interface IStoreAware {
    void AfterLoaded();
}
