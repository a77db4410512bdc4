/*
 * Fixes the generic scriptable-object base to the FullSerializerSerializer type argument.
 */
namespace FullInspector {
    public abstract class BaseScriptableObject : BaseScriptableObject<FullSerializerSerializer> {
    }
}
