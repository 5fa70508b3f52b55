/// <summary>
/// Base for per-entity components: it holds the proto and the owning entity given at construction,
/// and offers empty virtual cleanup and update hooks for subclasses to override.
/// </summary>
abstract public class CElement
{
    protected CElementProto mProto;
    protected CEntity mOwnerEntity;

    public CElement(CElementProto proto, CEntity owner)
    {
        mProto = proto;
        mOwnerEntity = owner;
    }

    public CEntity OwnerEntity { get { return mOwnerEntity; } }

    public virtual void Cleanup()
    { }

    public virtual void OnUpdate()
    { }
    
    public virtual void OnFixedUpdate()
    { }
}
