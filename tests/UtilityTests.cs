/*
 * Unit tests for standalone helpers: XTEA encryption, edge-triggered zero counters, comparators
 * read from JSON, tag joining, asset reference conversion and the shared RefInt. FromInspector
 * deserializes with Resources.JsonSettings, so enum names such as Greater bind by name.
 */
using System;
using System.Collections.Generic;
using NortaLix.Security;
using Newtonsoft.Json;
using Xunit;

public class UtilityTests
{
    [Fact]
    public void XteaRoundTripsAndRefusesBadInput()
    {
        Assert.Equal("secret text", XTEA.Decrypt(XTEA.Encrypt("secret text", "key"), "key"));
        var bytes = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
        // Nine bytes encrypt to 16, the next multiple of XTEA's 8-byte block, and decrypt back to
        // exactly the original nine bytes, even with a two-byte key.
        var encrypted = XTEA.Encrypt(bytes, new byte[] { 7, 7 });
        Assert.Equal(16, encrypted.Length);
        Assert.Equal(bytes, XTEA.Decrypt(encrypted, new byte[] { 7, 7 }));

        // Seven bytes with a one-byte key must be rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => XTEA.Decrypt(new byte[7], new byte[] { 7 }));
        // A wrong key may either throw with the message Invalid encrypted data or yield different
        // bytes; both outcomes pass.
        try
        {
            Assert.NotEqual(bytes, XTEA.Decrypt(encrypted, new byte[] { 8, 8 }));
        }
        catch (ArgumentException ex)
        {
            Assert.Equal("Invalid encrypted data", ex.Message);
        }
    }

    [Fact]
    public void ZeroCountersNeverGoBelowZeroAndTriggerOnEdges()
    {
        var counter = new ZeroCounter();
        // Decrementing at zero stays at zero. The values go 0, 1, 0, 0, 1, so ToString shows
        // True(1).
        counter--;
        Assert.False(counter);
        counter++;
        Assert.True(counter);
        counter--;
        counter--;
        counter++;
        Assert.Equal("True(1)", counter.ToString());

        var calls = new List<bool>();
        // The callback fires only when the count crosses zero. Values go 0, 1 (true), 2, 1, 0
        // (false), 0, giving true then false. Clear reports false again although the count is
        // already zero.
        var trigger = new ZeroCounterTrigger(calls.Add);
        trigger--;
        trigger++;
        trigger++;
        trigger--;
        trigger--;
        trigger--;
        Assert.Equal(new[] { true, false }, calls);
        Assert.Equal(0, trigger.State);
        trigger.Clear();
        Assert.Equal(new[] { true, false, false }, calls);
    }

    static T FromInspector<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json, UnityEngine.Resources.JsonSettings);
    }

    [Fact]
    public void ComparatorsMeetTheirOperators()
    {
        Func<string, int, bool> met = (op, other) =>
            FromInspector<Comparator<int>>("{\"compareOperator\":\"" + op + "\",\"value\":5}").IsMet(other);
        Assert.True(met("Equal", 5));
        Assert.False(met("Equal", 4));
        Assert.True(met("Greater", 6));
        Assert.False(met("Greater", 5));
        Assert.True(met("GreaterOrEqual", 5));
        Assert.False(met("GreaterOrEqual", 4));
        Assert.True(met("Less", 4));
        Assert.False(met("Less", 5));
        Assert.True(met("LessOrEqual", 5));
        Assert.False(met("LessOrEqual", 6));

        // Greater 1 and Less 3 accept 2 but not 3 under All, while Any accepts 3 through Greater
        // alone. All over an empty list is false, not vacuously true.
        const string comparators = "[{\"compareOperator\":\"Greater\",\"value\":1},{\"compareOperator\":\"Less\",\"value\":3}]";
        var all = FromInspector<MultipleComparator<int>>("{\"ComparatorLogic\":\"All\",\"Comparators\":" + comparators + "}");
        var any = FromInspector<MultipleComparator<int>>("{\"ComparatorLogic\":\"Any\",\"Comparators\":" + comparators + "}");
        Assert.True(all.IsMet(2));
        Assert.False(all.IsMet(3));
        Assert.True(any.IsMet(3));
        Assert.False(FromInspector<MultipleComparator<int>>("{\"ComparatorLogic\":\"All\",\"Comparators\":[]}").IsMet(2));
    }

    [Fact]
    public void TagsAssetRefsAndRefIntsHoldTheirValues()
    {
        // Null tags add nothing, newline included. A newline follows each non-null tag that is not
        // last in the array, hence a\n when the trailing entry is null.
        Assert.Equal("a\nc", new[] { new Tag { Name = "a" }, null, new Tag { Name = "c" } }.ToStringNewLine());
        Assert.Equal("a\n", new[] { new Tag { Name = "a" }, null }.ToStringNewLine());
        Assert.Equal(string.Empty, new Tag[0].ToStringNewLine());

        var text = new UnityEngine.TextAsset("data");
        var wrapper = FromInspector<AssetRef<UnityEngine.TextAsset>>("{}");
        // The wrapped Object field is private, so reflection sets it. The implicit conversion then
        // yields that same object, and a null wrapper converts to null.
        typeof(AssetRef<UnityEngine.TextAsset>).GetField("Object", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(wrapper, text);
        UnityEngine.TextAsset converted = wrapper;
        Assert.Same(text, converted);
        AssetRef<UnityEngine.TextAsset> none = null;
        converted = none;
        Assert.Null(converted);

        // RefInt is shared by reference: a change through one array slot is visible through the
        // other.
        var shared = new RefInt(1);
        var holders = new[] { shared, shared };
        holders[0].i += 2;
        Assert.Equal(3, holders[1].i);
    }
}
