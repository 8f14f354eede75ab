/*
 * Derives one time of day lying after or before a set of intervals, shifted by an offset, and
 * rejects a result that wraps past midnight into the intervals' hours.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Alvedor.bnNETServiceBasics.Infrastructure
{
public static class DateTimeIntervalExtension
	{
		public static TimeSpan GetTimeAfterIntervals(this IEnumerable<DateTimeInterval> intervals, short additionalMinutes, short additionalHours = 0)
		{
			var intervalList = intervals.ToList();

			var intervalsMax = intervalList.Max(i => i.Bis);
			var timeAfterMax = intervalsMax.AddHours(additionalHours).AddMinutes(additionalMinutes);
			// Only a result that rolled into the next day is checked: latest Bis 23:30 plus 1 h
			// gives 00:30, which is allowed if the earliest Von is 08:00 and rejected if it is
			// 00:15.
			if (!timeAfterMax.Date.Equals(intervalsMax.Date))
				if (timeAfterMax.TimeOfDay >= intervalList.Min().Von.TimeOfDay)
					throw new InvalidOperationException("Determined Time is in Datetimeinterval!");


			return timeAfterMax.TimeOfDay;
		}

		public static TimeSpan GetTimeBeforeIntervals(this IEnumerable<DateTimeInterval> intervals, short reducedMinutes, short reducedHours = 0)
		{
			var intervalList = intervals.ToList();

			var intervalsMin = intervalList.Min().Von;
			var timeBefore = intervalsMin.AddHours(-reducedHours).AddMinutes(-reducedMinutes);

			// This is the mirror case: a result that fell back into the previous day must stay
			// after the latest Bis time of day.
			if (!timeBefore.Date.Equals(intervalsMin.Date))
				if (timeBefore.TimeOfDay <= intervalList.Max(i => i.Bis).TimeOfDay)
					throw new InvalidOperationException("Determined Time is in Datetimeinterval!");

			return timeBefore.TimeOfDay;
		}
	}
}
