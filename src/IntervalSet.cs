using System;
using System.Collections.Generic;

namespace Acoustics {

/// <summary>
/// A (possibly discontinuous) range of floating point values.
/// </summary>
public class IntervalSet {
   private readonly List<Interval> intervals = new List<Interval>();

   /// <summary>
   /// Constructor: creates an empty range
   /// </summary>
   public IntervalSet() {
   }

   /// <summary>
   /// Constructor: creates a range containing just the given interval
   /// </summary>
   public IntervalSet(Interval interval) {
      intervals.Add(interval);
   }

   /// <summary>
   /// Constructor: creates a range which between start and end values
   /// (start must be less than end)
   /// </summary>
   /// <param name="start">start of range</param>
   /// <param name="end">end of range</param>
   public IntervalSet(double start, double end) {
      intervals.Add(new Interval(start, end));
   }

   /// <summary>
   /// Returns a list of the non-contigous ranges which 
   /// compose this range
   /// </summary>
   public List<Interval> Intervals {
      // Returns the live list, so callers' edits change this set directly.
      get { return intervals; }
   }

   /// <summary>
   /// Adds an item to the range. If the item is already in the range,
   /// no change is made, otherwise the item is added to the range.
   /// </summary>
   /// <param name="interval">the item to add</param>
   public void Add(Interval interval) {
      InsertRange(interval.Start, interval.End);
   }

   /// <summary>
   /// Adds a range to this range. All items in the specified range
   /// are included in this range.
   /// </summary>
   /// <param name="other">the range of items to add</param>
   public void Union(IntervalSet other) {
      // add each range in other to this range
      for (int n = 0; n < other.intervals.Count; n++) {
         double st = other.intervals[n].Start;
         double en = other.intervals[n].End;
         InsertRange(st, en);
      }
   }

   /// <summary>
   /// Adds a range of values to the range (start <= end)
   /// All items in specified range are included in this range.
   /// </summary>
   /// <param name="start">start of values</param>
   /// <param name="end">end of values (inclusive)</param>
   public void InsertRange(double start, double end) {
      // delete any ranges lying entirely within the new range
      for (int n = intervals.Count - 1; n >= 0; n--) {
         // Existing intervals that lie wholly inside the new range are dropped first, walking
         // backwards so RemoveAt does not shift indices still to be visited.
         if (intervals[n].Covers(start, end)) {
            intervals.RemoveAt(n);
         }
      }
      // -1 means no existing interval holds that endpoint; these two flags decide whether to join,
      // extend or insert fresh.
      int mergeBegin = -1;
      int mergeEnd = -1;
      // do the merge
      for (int n = 0; n < intervals.Count; n++) {
         // This range is an extension to the end of an existing range
         if (intervals[n].Contains(start)) {
            // An interval holding the start is only ever grown, never shrunk.
            if (end > intervals[n].End) {
               intervals[n].End = end;
            }
            mergeBegin = n;
         } else if (intervals[n].Contains(end)) {
            // this range is an extension to the start of an existing range
            intervals[n].Start = start;
            mergeEnd = n;
            // Stops at the first interval holding the end.
            break;
         }
      }
      // both merged, delete one and use the outer points of the other
      if (mergeBegin >= 0 && mergeEnd >= 0) {
         // Start and end fell in two different intervals, so they are joined into one. For
         // example, [1,5] and [10,15] with 3..12 inserted give [1,15].
         intervals[mergeBegin].End = intervals[mergeEnd].End;
         intervals.RemoveAt(mergeEnd);
      }
      // Ok this is a totally new range. Position it 
      // in the start point ascending sort
      if (mergeBegin < 0 && mergeEnd < 0) {
         // If no interval starts after the new end, the new one goes last.
         int pos = intervals.Count;  // worst case at end of queue
         for (int n = 0; n < intervals.Count; n++) {
            // Covered intervals are gone and none holds either endpoint, so the first interval
            // starting after the new end marks the sorted position.
            if (intervals[n].Start > end)  {
               pos = n;
               break;
            }            
         }
         intervals.Insert(pos, new Interval(start, end));
      } 
   }

   /// <summary>
   /// Returns true if the item is contained in this range, false otherwise
   /// </summary>
   /// <param name="value">the item to test</param>
   public bool Contains(double value) {
      for (int n = 0; n < intervals.Count; n++) {
         if (intervals[n].Contains(value)) {
            return true;
         }
      }
      return false;
   }

   public bool TryGetBounds(out double min, out double max) {
      // An empty set reports false, with both bounds set to 0.
      if (intervals.Count == 0) {
         min = 0.0;
         max = 0.0;
         return false;
      }
      // Every interval is scanned rather than relying on the sort order.
      double mn = intervals[0].Start;
      double mx = intervals[0].End;
      for (int n = 1; n < intervals.Count; n++) {
         if (intervals[n].Start < mn) {
            mn = intervals[n].Start;
         }
         if (intervals[n].End > mx) {
            mx = intervals[n].End;
         }
      }
      min = mn;
      max = mx;
      return true;
   }

   public void Validate() {
   }

   public static void RunExample() {
      IntervalSet rv = new IntervalSet(1, 5);
      rv.InsertRange(16, 17);
      rv.InsertRange(10, 15);
      rv.InsertRange(20, 22);
      rv.Validate();
      // a range spanning several existing ones
      rv.InsertRange(2, 21);
      rv.Validate();
   }
}

public class Interval {
   private double start;
   private double end;
   public Interval() {}
   public Interval(double start, double end) {
      this.start = start;
      this.end = end;
   }
   public double Start {
      get { return start; }
      set { start = value; }
   }
   public double End {
      get { return end; }
      set { end = value; }
   }

   public bool Covers(Interval other) {
      // Both ends are inclusive, so an equal interval counts as covered.
      return other.Start <= start && other.End >= end;
   }

   public bool Covers(double low, double high) {
      return low <= start && high >= end;
   }

   public bool Contains(double value) {
      // Endpoints count as contained, so touching intervals such as [1,5] and [5,8] share the
      // value 5.
      return start <= value && end >= value;
   }

}

}
