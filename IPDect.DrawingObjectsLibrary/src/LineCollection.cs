/*
 * Holds lines in a List without repeating any instance. Add appends a line and returns its index,
 * or returns -1 if the line is already present. Enumeration through the generic interface reads
 * the list by index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IPDect.CommonLibrary;

namespace IPDect.DrawingObjectsLibrary
{
    /// <summary>
    /// Summary description for LinesCollection.
    /// </summary>
    public sealed class LineCollection : IEnumerable<Line>
    {
        private List<Line> lines;

        public LineCollection()
        {
            lines = new List<Line>();
        }

        public int Add(Line line)
        {
            Diag.TraceProgramFlow();
            // Line does not override Equals, so this is a reference check. Two separate lines with
            // the same coordinates can both be added.
            if (!lines.Contains(line))
            {
                lines.Add(line);
                // The line was just appended and is not a duplicate, so this is Count - 1.
                return lines.IndexOf(line);
            }
            else return -1;
        }

        public override int GetHashCode()
        {
            int tmpInt = lines.GetHashCode();
            Diag.TraceProgramFlow();
            foreach (Line line in lines)
            {
                tmpInt ^= line.GetHashCode();
            }
            return tmpInt;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return lines.GetEnumerator();
        }

        IEnumerator<Line> IEnumerable<Line>.GetEnumerator()
        {
            // Reading by index avoids the List enumerator's version check. Changing the collection
            // during this loop does not throw InvalidOperationException, unlike the non-generic
            // enumerator.
            for (int i = 0; i < lines.Count; i++)
            {
                yield return lines[i];
            }
        }

        public void Remove(Line line)
        {
            Diag.TraceProgramFlow();
            lines.Remove(line);
        }
    }
}
