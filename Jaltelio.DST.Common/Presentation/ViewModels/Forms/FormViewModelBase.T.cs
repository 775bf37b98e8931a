using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Jaltelio.DST.Automation;
using Jaltelio.DST.Forms;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Utilities;

namespace Jaltelio.DST.Presentation.ViewModels.Forms
{
    /// <summary>
    /// Represents the base implementation of <see cref="IViewModel{T}"/> for forms,
    /// that is models whose form properties are exposed in the UI.
    /// </summary>
    /// <typeparam name="TModel">The type of the model.</typeparam>
    /// <seealso cref="ViewModelBase{T}" />
    public abstract class FormViewModelBase<TModel> : ViewModelBase<TModel>, IFormPropertySourceProvider, IFormPropertyBrowseCallback where TModel : class
    {
        /// <summary>
        /// Null until SetupFormPropertyViewModelsAsync first runs; the getters below treat null as
        /// no view models.
        /// </summary>
        private Dictionary<string, IFormPropertyViewModel[]> _formPropertyViewModelsByCategory; // category -> form property view models, set up when view models are created
        private Dictionary<string, FormPropertyCategoryViewModel> _formPropertyCategoryViewModelsByCategory; // category -> form property category view model

        /// <summary>
        /// Guards the dictionary read in GetFormPropertyViewModels.
        /// </summary>
        private object _formPropertyViewModelsLock = new object();

        /// <summary>
        /// Disabled categories are left out of AllFormPropertyViewModelsInEnabledCategories and so
        /// of HasErrors; they stay visible.
        /// </summary>
        private HashSet<string> _disabledCategories = new HashSet<string>();

        [Import(isGlobal: true)]
        private CustomFormPropertyViewModelDeclarationCollection _customFormPropertyViewModelDeclarations;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormViewModelBase{TModel}"/> class.
        /// </summary>
        protected FormViewModelBase()
        {
            // The provider calls back on every indexer access, so it always returns the view
            // models of the latest setup.
            FormPropertiesByCategory = new FormPropertyByCategoryProvider(category => GetFormPropertyViewModels(category).ToArray());
        }

        /// <summary>
        /// Gets the default form property view models (that is form property view models from the "" category).
        /// </summary>
        public IEnumerable<IFormPropertyViewModel> DefaultFormPropertyViewModels => GetFormPropertyViewModels(string.Empty);

        /// <summary>
        /// Gets a list with all form property view models.
        /// </summary>
        public IEnumerable<IFormPropertyViewModel> AllFormPropertyViewModels => (_formPropertyViewModelsByCategory?.Keys.SelectMany(GetFormPropertyViewModels)).OrEmpty();

        /// <summary>
        /// Gets a list with all form property view models that are defined in enabled categories.
        /// Set categories via <see cref="SetCategoryIsEnabled(string, bool)"/>.
        /// </summary>
        public IEnumerable<IFormPropertyViewModel> AllFormPropertyViewModelsInEnabledCategories => _formPropertyViewModelsByCategory.OrEmpty().Where(p => !_disabledCategories.Contains(p.Key)).SelectMany(p => p.Value).ToArray();

        /// <summary>
        /// Gets the list of form property category view models.
        /// </summary>
        public IEnumerable<FormPropertyCategoryViewModel> FormPropertyCategoryViewModels => (_formPropertyCategoryViewModelsByCategory?.Values).OrEmpty();

        /// <summary>
        /// Gets a value indicating whether one or more form properties have errors.
        /// </summary>
        public bool HasErrors => AllFormPropertyViewModelsInEnabledCategories.Where(vm => vm.IsEnabled).Any(vm => vm.HasErrors);

        /// <summary>
        /// Gets a value indicating whether form properties should be fetched from <see cref="Model" />
        /// (only relevant when setting up form properties; after setting up form properties
        /// the Model no longer has influence on the property used in the view).
        /// </summary>
        public virtual bool IncludeFormPropertiesFromModel => true;

        /// <summary>
        /// Gets the form properties by category.
        /// </summary>
        public FormPropertyByCategoryProvider FormPropertiesByCategory { get; }

        /// <summary>
        /// Gets a value indicating whether the automation form property name should be adjusted before it is set.
        /// </summary>
        protected virtual bool ShouldAdjustAutomationFormPropertyName => true;

        /// <summary>
        /// Refreshes the filtering for form properties.
        /// </summary>
        public void Refresh()
        {
            // Visibility comes from FormPropertyFilter; the category view models are refreshed
            // after all properties have their visibility.
            foreach (var formPropertyViewModel in AllFormPropertyViewModels)
                formPropertyViewModel.IsVisible = FormPropertyFilter(formPropertyViewModel);

            foreach (var formPropertyCategoryViewModel in FormPropertyCategoryViewModels)
                formPropertyCategoryViewModel.Refresh();

            NotifyAllPropertiesChanged();
        }

        /// <summary>
        /// Gets the form property sources. These sources are queried for form properties.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> GetFormPropertySources()
        {
            // This is how the model's properties join the scan: GetFormPropertiesAsync queues this
            // view model first and then every source it returns here.
            if (Model != null && IncludeFormPropertiesFromModel)
                return new[] { Model };
            return Enumerable.Empty<object>();
        }

        /// <summary>
        /// Sets whether a category is enabled.
        /// </summary>
        /// <param name="category">Category.</param>
        /// <param name="isEnabled">True if the category is enabled, false otherwise.</param>
        public void SetCategoryIsEnabled(string category, bool isEnabled)
        {
            // Raises no change notification; HasErrors and the enabled-category list pick this up
            // on their next read.
            if (isEnabled)
                _disabledCategories.Remove(category);
            else
                _disabledCategories.Add(category);
        }

        /// <summary>
        /// Notifies that the form properties have changed and rebuilds the view model accordingly.
        /// </summary>
        public async void NotifyFormPropertyViewModelsChanged()
        {
            // The method is async void, so callers cannot await the rebuild or observe its
            // exceptions.
            await SetupFormPropertyViewModelsAsync();
        }

        /// <summary>
        /// Called when the view model is ready.
        /// </summary>
        protected override async Task OnReadyAsync()
        {
            await base.OnReadyAsync();

            await SetupFormPropertyViewModelsAsync();
        }

        /// <summary>
        /// Called when the automation context values should be added to the specified automation context.
        /// </summary>
        /// <param name="context">Context.</param>
        protected override async Task OnSetupAutomationContextAsync(AutomationContext context)
        {
            await base.OnSetupAutomationContextAsync(context);

            foreach (var formPropertyViewModel in AllFormPropertyViewModels)
            {
                Func<JToken, Task> automationSet = null;
                // Read-only properties get a null setter, so automation can read them but not
                // write them.
                if (!formPropertyViewModel.Model.IsReadOnly)
                    automationSet = async jValue => formPropertyViewModel.Model.AutomationValue = jValue;

                var formPropertyName = formPropertyViewModel.Name;
                if (ShouldAdjustAutomationFormPropertyName)
                    formPropertyName = AutomationHelper.AdjustName(formPropertyName);

                // The getter reads AutomationValue each time it is invoked, not once at setup.
                context.WithProperty(new AutomationProperty(formPropertyName, async () => formPropertyViewModel.Model.AutomationValue, automationSet));
            }
        }

        /// <summary>
        /// Called when the view model is being disposed.
        /// </summary>
        protected override void OnDispose()
        {
            // Disposes the property view models and clears the dictionary, so later reads return
            // nothing.
            if (_formPropertyViewModelsByCategory != null)
            {
                foreach (var formPropertyViewModels in _formPropertyViewModelsByCategory.Values)
                    formPropertyViewModels.DisposeMany();
                _formPropertyViewModelsByCategory.Clear();
            }

            base.OnDispose();
        }

        /// <summary>
        /// Gets the form properties to use.
        /// </summary>
        /// <returns>Form properties.</returns>
        protected virtual async Task<IFormProperty[]> GetFormPropertiesAsync()
        {
            // Breadth-first walk over property sources, starting with this view model. The set
            // stops a source being processed twice, e.g. when A returns B and B returns A.
            List<IFormProperty> formProperties = new List<IFormProperty>();
            Queue<object> formPropertySourceQueue = new Queue<object>(new[] { this });
            HashSet<object> formPropertySourceHashSet = new HashSet<object>();
            
            while (!formPropertySourceQueue.IsEmpty())
            {
                var formPropertySource = formPropertySourceQueue.Dequeue();

                // Skip form property sources that have already been processed (circular dependencies are skipped)
                if (!formPropertySourceHashSet.Add(formPropertySource))
                    continue;

                // A source can supply properties both as an IFormPropertyProvider and through
                // scanning; both sets are kept.
                if (formPropertySource is IFormPropertyProvider formPropertyProvider)
                    formProperties.AddRange(formPropertyProvider.GetFormProperties().OrEmpty());

                var newFormProperties = FormPropertyScanner.GetFormProperties(formPropertySource);
                formProperties.AddRange(newFormProperties);

                if (formPropertySource is IFormPropertySourceProvider formPropertySourceProvider)
                {
                    foreach (var formPropertySubSource in formPropertySourceProvider.GetFormPropertySources())
                    {
                        // Null sub-sources are skipped before queuing.
                        if (formPropertySubSource == null)
                            continue;

                        formPropertySourceQueue.Enqueue(formPropertySubSource);
                    }
                }
            }

            // Initialize runs only after every source has been scanned, so each property is
            // initialized exactly once per call.
            foreach (var formProperty in formProperties)
                formProperty.Initialize();

            return formProperties.ToArray();
        }

        /// <summary>
        /// Called when a form property is browsed.
        /// </summary>
        /// <param name="parameter">Form property options.</param>
        protected virtual void OnFormPropertyBrowse(object parameter)
        {
        }

        /// <summary>
        /// Called when the value of a form property changed.
        /// </summary>
        /// <param name="formPropertyViewModel">Form property view model.</param>
        protected virtual void OnFormPropertyChanged(IFormPropertyViewModel formPropertyViewModel)
        {
            // HasErrors is derived from all enabled properties, so any single change can alter it.
            NotifyPropertyChanged(nameof(HasErrors));
        }

        /// <summary>
        /// Called before form properties are prepared. This method can be used to prepare dependencies that are
        /// required for the form properties to work.
        /// </summary>
        protected virtual async Task OnPrepareFormPropertyDependenciesAsync()
        {
        }

        /// <summary>
        /// Gets a form property view model by name, or null if no such form property exists.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <returns>Form property view model; or null.</returns>
        protected IFormPropertyViewModel GetFormPropertyViewModel(string name)
        {
            // First match by name; null before setup or when no property has that name.
            return AllFormPropertyViewModels.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// Calls Update on the first view model with this name and stops; does nothing before setup
        /// or when no name matches.
        /// </summary>
        protected void UpdateFormProperty(string name)
        {
            if (_formPropertyViewModelsByCategory == null)
                return;

            foreach (var formPropertyViewModels in _formPropertyViewModelsByCategory.Values)
            {
                var formPropertyViewModel = formPropertyViewModels.FirstOrDefault(p => p.Name == name);
                if (formPropertyViewModel != null)
                {
                    formPropertyViewModel.Model.Update();
                    break;
                }
            }
        }

        /// <summary>
        /// Gets all form property view models for the given category.
        /// </summary>
        /// <param name="category">Category.</param>
        /// <returns>Form property view models.</returns>
        protected IEnumerable<IFormPropertyViewModel> GetFormPropertyViewModels(string category)
        {
            lock (_formPropertyViewModelsLock)
            {
                // Before setup, and for an unknown category, the result is empty rather than null.
                if (_formPropertyViewModelsByCategory == null)
                    return new IFormPropertyViewModel[0];
                return _formPropertyViewModelsByCategory.GetValueOrDefault(category).OrEmpty();
            }
        }

        /// <summary>
        /// A filter that determines whether the specified form property should be displayed.
        /// </summary>
        /// <param name="formPropertyViewModel">Form property view model.</param>
        /// <returns>True if the form property should be displayed.</returns>
        protected virtual bool FormPropertyFilter(IFormPropertyViewModel formPropertyViewModel)
        {
            return FormPropertyFilter(formPropertyViewModel.Model);
        }
        
        /// <summary>
        /// A filter that determines whether the specified form property should be displayed.
        /// </summary>
        /// <param name="formProperty">Form property.</param>
        /// <returns>True if the form property should be displayed.</returns>
        protected virtual bool FormPropertyFilter(IFormProperty formProperty)
        {
            // By default every property is shown.
            return true;
        }

        /// <summary>
        /// Setups the form property view models.
        /// </summary>
        private async Task SetupFormPropertyViewModelsAsync()
        {
            // Dependencies are prepared before the old view models are disposed and the new
            // properties are collected.
            await OnPrepareFormPropertyDependenciesAsync();

            // The old view models are disposed here, but the dictionaries still refer to them
            // until they are replaced below.
            AllFormPropertyViewModels.DisposeMany();
            FormPropertyCategoryViewModels.DisposeMany();

            var formPropertyViewModels = (await GetFormPropertiesAsync()).Select(CreateFormPropertyViewModel).ToArray();

            foreach (var formPropertyViewModel in formPropertyViewModels)
                formPropertyViewModel.ValueChanged += (sender, e) => OnFormPropertyChanged(formPropertyViewModel);

            // A null category joins the "" group used by DefaultFormPropertyViewModels, e.g.
            // categories null, "Advanced", null give the keys "" and "Advanced".
            _formPropertyViewModelsByCategory = formPropertyViewModels.GroupBy(p => p.Model.Category ?? "").ToDictionary(g => g.Key, g => g.ToArray());

            // Each category view model gets a delegate rather than an array, so it reads the
            // current view models of its key.
            _formPropertyCategoryViewModelsByCategory = _formPropertyViewModelsByCategory.ToDictionary(p => p.Key, p => GetViewModelFactory<FormPropertyCategoryViewModel>().CreateViewModel(vm =>
                vm.Setup(p.Key, () => GetFormPropertyViewModels(p.Key))
            ));

            // Refresh applies the filter before the notifications go out.
            Refresh();
            NotifyAllPropertiesChanged();
            Commands.NotifyAll();
        }

        /// <summary>
        /// Creates the form property view model corresponding to the specified form property.
        /// </summary>
        /// <param name="formProperty">Form property.</param>
        /// <returns>Form property view model.</returns>
        private IFormPropertyViewModel CreateFormPropertyViewModel(IFormProperty formProperty)
        {
            // The first declaration whose condition matches wins, so the order of the collection
            // decides; with no match, DefaultFormPropertyViewModel is used.
            var customFormPropertyViewModelDeclaration = _customFormPropertyViewModelDeclarations.FirstOrDefault(d => d.Condition.Invoke(formProperty));
            var viewModelType = customFormPropertyViewModelDeclaration?.FormPropertyViewModelType ?? typeof(DefaultFormPropertyViewModel);
            return (IFormPropertyViewModel)GetViewModelFactory(viewModelType).CreateViewModel(formProperty);
        }

        /// <summary>
        /// Notifies the browse for the given form property.
        /// </summary>
        /// <param name="parameter">Parameter.</param>
        void IFormPropertyBrowseCallback.NotifyBrowse(object parameter) => OnFormPropertyBrowse(parameter);

        /// <summary>
        /// Form property manager that returns form properties for the given category.
        /// </summary>
        public class FormPropertyByCategoryProvider
        {
            private readonly Func<string, IFormPropertyViewModel[]> _getViewModels;

            /// <summary>
            /// Initializes a new instance of the <see cref="FormPropertyByCategoryProvider"/> class.
            /// </summary>
            /// <param name="getViewModels">Use the given get view models.</param>
            public FormPropertyByCategoryProvider(Func<string, IFormPropertyViewModel[]> getViewModels)
            {
                _getViewModels = getViewModels;
            }

            /// <summary>
            /// Gets form properties by the given category.
            /// </summary>
            /// <param name="category">Category.</param>
            /// <returns>Form properties.</returns>
            public IFormPropertyViewModel[] this[string category] => _getViewModels(category);
        }
    }
}
