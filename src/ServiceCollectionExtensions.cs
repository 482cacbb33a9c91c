#nullable enable

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Markup;
using EmbeddedUI.Services;
using EmbeddedUI.Services.SystemValidation;
using Microsoft.Extensions.DependencyInjection;

namespace EmbeddedUI;

/// <summary>
/// Provides extension methods for registering services in a dependency injection container.
/// </summary>
[ExcludeFromCodeCoverage]
public static class ServiceCollectionExtensions
{
    /// <summary>
    ///     Registers a view and its view model for WPF navigation, associating the view with a specific key and ensuring
    ///     lifetime management.
    /// </summary>
    /// <remarks>
    ///     Use this method to enable navigation between WPF views and view models within a dependency injection
    ///     container. Each view and view model is registered as transient, and the view is associated with the specified
    ///     key. The method subscribes to the view's Unloaded event to dispose of the view model when the view is removed.
    ///     This pattern helps manage resources and ensures proper MVVM navigation behavior.
    /// </remarks>
    /// <typeparam name="TView">The type of the WPF view to be registered. Must derive from <see cref="FrameworkElement"/> and have a public parameterless constructor.</typeparam>
    /// <typeparam name="TViewModel">The type of the view model to be registered. Must be a reference type.</typeparam>
    /// <param name="services">The <see cref="IServiceCollection"/> to which the view and view model are added.</param>
    /// <param name="serviceKey">A key that identifies the registered view. Used for resolving the view by key in navigation scenarios.</param>
    /// <returns>The <see cref="IServiceCollection"/> instance with the view and view model registered for navigation.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="services"/> is <c>null</c> or <paramref name="serviceKey"/> is <c>null</c>.</exception>
    [ExcludeFromCodeCoverage]
    public static IServiceCollection AddNavigation<TView, TViewModel>(this IServiceCollection services, object serviceKey)
        where TView : FrameworkElement, new()
        where TViewModel : class
    {
        // Both arguments are checked before anything is added, so a failed call leaves the
        // collection unchanged.
        ThrowHelper.ThrowIfNull(services, nameof(services));
        ThrowHelper.ThrowIfNull(serviceKey, nameof(serviceKey));

        // The view model is transient, so every view built by the keyed factory gets its own
        // instance, which that view disposes on Unloaded.
        services.AddTransient<TViewModel>();
        // Each resolution by key builds a new view. TView is created with new() rather than by the
        // container, so the view's constructor cannot take injected services.
        services.AddKeyedTransient<FrameworkElement>(
            serviceKey,
            (provider, key) =>
            {
                var viewModel = provider.GetRequiredService<TViewModel>();
                var view = new TView();
                // Localization is optional here. Without the service, the view keeps the default
                // WPF Language, en-US.
                var localizationService = provider.GetService<ILocalizationService>();
                if (localizationService is not null)
                {
                    var culture = localizationService.CurrentCulture;
                    // FrameworkElement.Language sets the culture that bindings use to format
                    // values, so views follow the selected setup language.
                    view.Language = XmlLanguage.GetLanguage(culture.IetfLanguageTag);
                }

                view.DataContext = viewModel;
                // The handler is static, so the subscription captures neither the provider nor the
                // view model.
                view.Unloaded += View_Unloaded;

                return view;
            });

        return services;
    }

    /// <summary>
    ///     Registers a prerequisite check service implementing <see cref="IPrerequisiteCheck"/> with the specified dependency
    ///     injection container, allowing for optional configuration of the service instance.
    /// </summary>
    /// <remarks>
    ///     Use this method to register services that require prerequisite validation before application startup
    ///     or operation. The optional <paramref name="configure"/> delegate enables customization of the service instance,
    ///     such as setting properties or invoking methods, during registration.
    /// </remarks>
    /// <typeparam name="T">The type of prerequisite check to register. Must be a reference type that implements <see cref="IPrerequisiteCheck"/>.
    /// </typeparam>
    /// <param name="services">The <see cref="IServiceCollection"/> to which the prerequisite check service will be added.</param>
    /// <param name="configure">An optional delegate that allows for additional configuration of the <typeparamref name="T"/> instance after
    /// it is created.</param>
    /// <returns>The <see cref="IServiceCollection"/> instance with the prerequisite check service registered.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="services"/> is <c>null</c>.</exception>
    public static IServiceCollection AddPrerequisiteCheck<T>(this IServiceCollection services, Action<T>? configure = null)
        where T : class, IPrerequisiteCheck
    {
        ThrowHelper.ThrowIfNull(services, nameof(services));

        // The concrete type is registered so the factory below can resolve T with its own
        // constructor dependencies.
        services.AddTransient<T>();
        // The factory runs configure on every resolution, so each enumeration of
        // IPrerequisiteCheck returns new, configured instances. Calling this twice for the same T
        // adds two entries.
        services.AddTransient<IPrerequisiteCheck, T>(provider =>
        {
            var check = provider.GetRequiredService<T>();
            configure?.Invoke(check);
            return check;
        });

        return services;
    }

    /// <summary>
    /// Event handler for the Unloaded event of a FrameworkElement to dispose of its DataContext if it implements IDisposable.
    /// </summary>
    /// <param name="sender">The object that triggered the event.</param>
    /// <param name="e">Event arguments for the routed event.</param>
    [ExcludeFromCodeCoverage]
    private static void View_Unloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement frameworkElement)
        {
            return;
        }

        // The handler detaches on the first Unloaded, so later Unloaded events of the same view do
        // not dispose the view model again.
        frameworkElement.Unloaded -= View_Unloaded;
        if (frameworkElement.DataContext is IDisposable dataContext)
        {
            dataContext.Dispose();
        }
    }
}
