/*
 * Joins the names of non-null tags with newlines and adds no newline after the last element.
 */
using System.Text;

public static class TagExtensions
{
    public static string ToStringNewLine(this Tag[] tags)
    {
        var sb = new StringBuilder();
        int size = tags.Length - 1;
        for (int i = 0; i < size; i++)
        {
            if (tags[i] == null)
            {
                continue;
            }
            sb.AppendFormat("{0}\n", tags[i].Name);
        }
        // If the last element is null, the name before it keeps its trailing newline, so [a, null]
        // gives "a" plus a newline. An empty array gives "".
        if (size >= 0 && tags[size] != null)
        {
            sb.Append(tags[size].Name);
        }

        return sb.ToString();
    }
}
