/// <summary>
/// Two reference-type counters: ++ raises the count, -- lowers it through MathfExt.ClampToZero, and
/// the object converts to true while the count is above zero. ZeroCounterTrigger also calls a
/// stored handler when the count leaves zero, when it steps down from one, and on every Clear.
/// </summary>
public class ZeroCounter
{
    int state = 0;
    
    void Decrement()
    {
        state--;
        state=MathfExt.ClampToZero(state);
    }
    
    void Increment()
    {
        state++;
    }
    
    /// <summary>
    /// Changes and returns the same instance, so the value of x++ already shows the new count.
    /// </summary>
    public static ZeroCounter operator ++(ZeroCounter c)
    {
        c.Increment();
        return c;
    }
    
    public static ZeroCounter operator --(ZeroCounter c)
    {
        c.Decrement();
        return c;
    }
    
    public static  implicit operator bool(ZeroCounter c)
    {
        return c.state>0;
    }

    public void Clear()
    {
        state = 0;
    }

    public override string ToString()
    {
        // For example, a count of 2 gives "True(2)".
        return $"{(state>0)}({state.ToString()})";
    }
}

public class ZeroCounterTrigger
{
    /// <summary>
    /// May be null, since each call checks for null first. ResetAction replaces it without calling
    /// it.
    /// </summary>
    System.Action<bool> changeStateHandler;
    
    int state = 0;
    public int State
    {
        get
        {
            return state;
        }
    }
    
    public bool isActive
    {
        get
        {
            return state>0;
        }
    }
    
    public bool IsMaxNonActive
    {
        get
        {
            return state ==0;
        }
    }
    
    public bool IsMinActive
    {
        get
        {
            return state ==1;
        }
    }

    
    // ======================================================
    #region CONSTRUCTORS
    public ZeroCounterTrigger(System.Action<bool> changeStateHandler)
    {
        this.changeStateHandler = changeStateHandler;
    }

    public void ResetAction(System.Action<bool> changeStateHandler)
    {
        this.changeStateHandler = changeStateHandler;
    }

    // ======================================================
    #endregion CONSTRUCTORS
    // ======================================================
    
    void Decrement()
    {
        int prev = state;
        state--;
        state=MathfExt.ClampToZero(state);
        // Fires only on the step down from 1 and passes isActive as it is after the decrement.
        // Decrements from 0 or from above 1 are silent.
        if (prev==1 && changeStateHandler != null)
        {
            changeStateHandler(isActive);
        }
    }
    
    void Increment()
    {
        int prev = state;
        state++;
        // Fires only on the step from 0 to 1. Further increments are silent.
        if (prev==0 && changeStateHandler != null)
        {
            changeStateHandler(isActive);
        }
    }

    
    public static ZeroCounterTrigger operator ++(ZeroCounterTrigger c)
    {
        c.Increment();
        return c;
    }
    
    public static ZeroCounterTrigger operator --(ZeroCounterTrigger c)
    {
        c.Decrement();
        return c;
    }
    
    public static  implicit operator bool(ZeroCounterTrigger c)
    {
        return c.isActive;
    }
    
    public void Clear()
    {
        state = 0;
        // Unlike the counting steps, Clear fires with false every time, even when the count was
        // already zero.
        if (changeStateHandler != null)
        {
            changeStateHandler(isActive);
        }
    }
}
