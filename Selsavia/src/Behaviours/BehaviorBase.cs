/*
 * Generic base for behaviours that keeps a reference to the element it is attached to and copies
 * that element's BindingContext onto itself, so bindings declared on the behaviour see the same
 * context.
 */
using System;
using Xamarin.Forms;
namespace Selsavia.Behaviours
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            // Must be set before BindingContext below, because that assignment runs the
            // OnBindingContextChanged override, which reads AssociatedObject.
            AssociatedObject = bindable;
            if (bindable.BindingContext != null)
            {
                this.BindingContext = bindable.BindingContext;
            }
            bindable.BindingContextChanged += OnBindingContextChanged;
        } 

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
