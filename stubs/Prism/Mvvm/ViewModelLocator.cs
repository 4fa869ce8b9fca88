// Stand-in for Prism's Prism.Mvvm.ViewModelLocator (Prism.Forms) and ViewModelLocationProvider (Prism.Core).
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    /// <summary>
    /// AutowireViewModel="True" sets the view's BindingContext to its view model, built by the default factory.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool?)newValue == true)
                ViewModelLocationProvider.AutoWireViewModelChanged(bindable, (view, viewModel) => ((BindableObject)view).BindingContext = viewModel);
        }
    }

    /// <summary>
    /// Finds a view's view model type (a registered mapping, else Views.X → ViewModels.XViewModel in the view's
    /// assembly) and builds it with the default factory.
    /// </summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> m_typeMappings = new Dictionary<string, Type>();
        private static Func<object, Type, object> m_defaultViewModelFactory = (view, type) => Activator.CreateInstance(type);

        public static void SetDefaultViewModelFactory(Func<object, Type, object> viewModelFactory)
        {
            m_defaultViewModelFactory = viewModelFactory;
        }

        public static void Register(string viewTypeName, Type viewModelType)
        {
            m_typeMappings[viewTypeName] = viewModelType;
        }

        public static void Register<TView, TViewModel>() => Register(typeof(TView).ToString(), typeof(TViewModel));

        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            Type viewType = view.GetType();
            if (!m_typeMappings.TryGetValue(viewType.ToString(), out Type viewModelType))
            {
                string viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
                string suffix = viewName.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
                viewModelType = viewType.Assembly.GetType(viewName + suffix);
            }
            if (viewModelType != null)
                setDataContextCallback(view, m_defaultViewModelFactory(view, viewModelType));
        }
    }
}
