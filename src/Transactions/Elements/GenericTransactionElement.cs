/// <summary>
/// Base for typed elements. Apply(T) runs the optional processing handler on the value, stores the
/// result as Obj, and returns the apply handler's result. With no apply handler, it returns false
/// and leaves Obj unchanged.
/// </summary>
public abstract class GenericTransactionElement<T> : TransactionElement
{
    private readonly OnApplyHandler<T> onApplyHandler;
    private readonly OnProcessHandler<T> onProcessHandler;

    protected T Obj { get; private set; }

    // --- Construction -------------------

    public GenericTransactionElement(OnApplyHandler<T> onApplyHandler, OnProcessHandler<T> onProcessHandler = null)
    {
        this.onApplyHandler = onApplyHandler;
        this.onProcessHandler = onProcessHandler;
    }

    // --- Transaction ---

    public virtual bool Apply(T obj)
    {
        if ( onApplyHandler == null )
            return false;
        
        if ( onProcessHandler != null )
            obj = onProcessHandler(obj);

        // Obj is stored before the handler runs, so ToSFSObject and ToString see the value even
        // when the handler returns false.
        Obj = obj;

        return onApplyHandler(obj);
    }

    public override string ToString()
    {
        return string.Format("[{0}: {1}]", ElementType, Obj == null ? "null" : Obj.ToString());
    }
}
