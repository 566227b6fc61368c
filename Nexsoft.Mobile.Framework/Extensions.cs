// The maker's helpers: collection and view-model extensions, exceptions.
namespace Nexsoft.Mobile.Framework.Extensions
{
    public static class FrameworkExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items, bool clear = false)
        {
            if (clear) collection.Clear();
            if (items != null) foreach (var item in items) collection.Add(item);
        }

        // A page or view: its binding context; anything else: itself.
        public static T GetViewModel<T>(this object source) where T : class => source as T ?? (source as BindableObject)?.BindingContext as T;
    }
}

namespace Nexsoft.Mobile.Framework.ViewModels
{
    public static class ViewModelExtensions
    {
        // Not null, and for a Guid not empty.
        public static bool IsAssigned(this object value) => value is Guid g ? g != Guid.Empty : value != null;
    }
}

namespace Nexsoft.Mobile.Framework.Exceptions
{
    public class InternetConnectionException(string message = "Internet non disponible !") : Exception(message);
}
