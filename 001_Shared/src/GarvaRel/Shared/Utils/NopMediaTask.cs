/*
 * Marks the media info as processed when constructed and otherwise inherits the no-op task
 * behaviour.
 */
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.Utils
{
	public class NopMediaTask : NopManagedTask<int>, IMediaTask
	{
		public NopMediaTask(ReportMediaInfo mediaInfo)
		{
			mediaInfo.IsProcessed = true;
		}
	}
}
