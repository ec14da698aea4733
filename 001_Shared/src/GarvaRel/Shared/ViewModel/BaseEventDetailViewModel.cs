/*
 * Base for detail view models that holds the event of type T they show.
 */
namespace GarvaRel.Shared.ViewModel
{
    public class BaseEventDetailViewModel<T> : ViewModel
    {
        protected T ev;

        public BaseEventDetailViewModel(T ev)
        {
            this.ev = ev;
        }
    }
}
