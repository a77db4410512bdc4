/*
 * Serializable conditions that test a value against configured thresholds. Comparator compares the
 * tested value with its stored value using the default comparer and maps the sign of the result
 * through its operator. MultipleComparator combines several Comparators with all or any logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Comparator<T> {
    [SerializeField] private CompareOperator compareOperator;

    public T value;

    public bool IsMet(T other) {
        var comparer = Comparer<T>.Default;
        // The tested value is the left operand. With value 5 and Greater, IsMet(7) is true and
        // IsMet(3) is false.
        var result = comparer.Compare(other, value);

        switch (compareOperator) {
            case CompareOperator.Equal:
                return result == 0;

            case CompareOperator.Greater:
                return result > 0;

            case CompareOperator.GreaterOrEqual:
                return result >= 0;

            case CompareOperator.Less:
                return result < 0;

            case CompareOperator.LessOrEqual:
                return result <= 0;

            default:
                throw new InvalidOperationException();
        }
    }

    private enum CompareOperator {
        Equal,
        Greater,
        Less,
        GreaterOrEqual,
        LessOrEqual
    }
}

public class MultipleComparator<T> {
    [SerializeField] private Logic ComparatorLogic;
    [SerializeField] private Comparator<T>[] Comparators;

    public bool IsMet(T other) {
        // A missing or empty list counts as unmet even under All, although LINQ's All would return
        // true for an empty sequence.
        if (Comparators == null || !Comparators.Any()) {
            return false;
        }

        switch (ComparatorLogic) {
            case Logic.All:
                // All stops at the first comparator that fails, and Any stops at the first one
                // that passes.
                return Comparators.All(c => c.IsMet(other));

            case Logic.Any:
                return Comparators.Any(c => c.IsMet(other));

            default:
                throw new Exception("Not Implemented");
        }
    }

    private enum Logic {
        All,
        Any
    }
}
