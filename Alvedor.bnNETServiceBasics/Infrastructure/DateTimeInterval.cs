/*
 * Holds a start (Von) and end (Bis) time; ordering compares only Von, so two intervals with the
 * same start count as equal whatever their ends.
 */
using System;


namespace Alvedor.bnNETServiceBasics.Infrastructure
{
	public class DateTimeInterval : IComparable<DateTimeInterval>
	{
		public DateTime Von { get; private set; }

		public DateTime Bis { get; private set; }

		public DateTimeInterval(DateTime von, DateTime bis)
		{
			Von = von;
			Bis = bis;
		}


		public int CompareTo(DateTimeInterval obj)
		{
			if (Von < obj.Von)
				return -1;
			if (Von == obj.Von)
				return 0;
			return 1;
		}
	}
}
