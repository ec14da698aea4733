/*
 * Drawing for each SSA object subtype through overloads chosen by static type, plus clearing all
 * drawn objects.
 */
using GarvaRel.Shared.Model.Ssa;

namespace GarvaRel.Shared.ViewModel.MapModel
{
    public interface ISsaObjectDrawer
    {
        void DrawSsaObject(PersonSsaObject obj);
        void DrawSsaObject(ShapeSsaObject obj);
        void DrawSsaObject(AlertAttachmentSsaObject obj);
        void DrawSsaObject(EventSsaObject obj);
        void ClearObjects();
    }
}
