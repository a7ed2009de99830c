// Stand-in for MvvmCross (not the real library): the binding context pages hold and the non-generic Count extension.
using System.Collections;
using MvvmCross.Base;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext : IMvxDataConsumer
    {
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        public MvxBindingContext()
        {
        }

        public MvxBindingContext(object dataContext)
        {
            DataContext = dataContext;
        }

        /// <summary>
        /// Setting this raises no change event and reapplies no bindings, unlike the MvvmCross
        /// binding context.
        /// </summary>
        public object DataContext { get; set; }
    }
}

namespace MvvmCross.Binding.Extensions
{
    public static class MvxEnumerableExtensions
    {
        public static int Count(this IEnumerable enumerable)
        {
            if (enumerable is ICollection collection)
            {
                return collection.Count;
            }
            var count = 0;
            foreach (var _ in enumerable)
            {
                count++;
            }
            return count;
        }
    }
}
