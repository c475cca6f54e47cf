/*
 * Hook that implementers run after a file system has been loaded.
 */
namespace VALMELOR.Logical;

public interface IFSLoadedAware {
    void AfterFsLoaded();
}
