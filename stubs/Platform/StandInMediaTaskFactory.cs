// Stands in for the app projects' IMediaTaskFactory: the platform's media re-encoding before upload; here media goes as recorded (the project's NopMediaTask).
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Stubs.Platform
{
    public class StandInMediaTaskFactory : IMediaTaskFactory
    {
        public IMediaTask Create(ReportMediaInfo mediaInfo) => new NopMediaTask(mediaInfo);
    }
}
