/*
 * Turns the embedded Tags resource text into one Tag per line, trimmed.
 */
using System.Collections.Generic;

public static class TagListReader

{





    public static IEnumerable<DB.Extensibility.Plugins.Tag> GetTags()

    {

        var tags = new List<DB.Extensibility.Plugins.Tag>();



        // Splitting on CR and LF, dropping empties, handles either line ending.
        foreach (var line in ZenneVel.Properties.Resources.Tags.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries))

        {

            tags.Add(new DB.Extensibility.Plugins.Tag(line.Trim()));

        }



        return tags;

    }

}
