/*
 * Groups per-status summaries alongside a UsersCount.
 */
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.AO
{
	public class APIEventSummaryModel
	{
		public List<APIEventSummary> eventSummaryList { get; set; }
		public int UsersCount { get; set; }
	}
}
