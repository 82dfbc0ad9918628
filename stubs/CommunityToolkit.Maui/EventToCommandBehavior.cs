// Stand-in for CommunityToolkit.Maui written for this project (not the real package).
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;

namespace CommunityToolkit.Maui.Behaviors;

/// <summary>Runs a command whenever the named event of the attached element fires.</summary>
public class EventToCommandBehavior : Behavior<VisualElement>
{
    public static readonly BindableProperty EventNameProperty =
        BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), string.Empty,
            propertyChanged: (b, _, _) => ((EventToCommandBehavior)b).Resubscribe());

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

    static readonly MethodInfo OnEventMethod =
        typeof(EventToCommandBehavior).GetMethod(nameof(OnEventRaised), BindingFlags.Instance | BindingFlags.NonPublic)!;

    VisualElement? element;
    EventInfo? eventInfo;
    Delegate? handler;

    public string EventName
    {
        get => (string)GetValue(EventNameProperty);
        set => SetValue(EventNameProperty, value);
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        element = bindable;
        BindingContext = bindable.BindingContext;
        bindable.BindingContextChanged += OnElementBindingContextChanged;
        Subscribe();
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        Unsubscribe();
        bindable.BindingContextChanged -= OnElementBindingContextChanged;
        BindingContext = null;
        element = null;
        base.OnDetachingFrom(bindable);
    }

    void OnElementBindingContextChanged(object? sender, EventArgs e) => BindingContext = element?.BindingContext;

    void Resubscribe()
    {
        Unsubscribe();
        Subscribe();
    }

    void Subscribe()
    {
        if (element is null || string.IsNullOrWhiteSpace(EventName))
            return;

        var info = element.GetType().GetRuntimeEvent(EventName)
            ?? throw new ArgumentException($"EventToCommandBehavior: cannot find event '{EventName}' on {element.GetType().Name}.");

        // Build a delegate of the event's own handler type that calls OnEventRaised(sender, args).
        var handlerType = info.EventHandlerType!;
        var invoke = handlerType.GetMethod("Invoke")!;
        var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
        var sender = parameters.Length > 0 ? (Expression)Expression.Convert(parameters[0], typeof(object)) : Expression.Constant(null);
        var args = parameters.Length > 1 ? (Expression)Expression.Convert(parameters[1], typeof(object)) : Expression.Constant(null);
        var body = Expression.Call(Expression.Constant(this), OnEventMethod, sender, args);

        handler = Expression.Lambda(handlerType, body, parameters).Compile();
        eventInfo = info;
        info.AddEventHandler(element, handler);
    }

    void Unsubscribe()
    {
        if (element is not null && eventInfo is not null && handler is not null)
            eventInfo.RemoveEventHandler(element, handler);

        eventInfo = null;
        handler = null;
    }

    /// <summary>
    /// Event arguments are dropped here, so with CommandParameter null the command gets null; the
    /// toolkit's behavior passes the event args in that case (or what its EventArgsConverter makes
    /// of them), and this stub has no EventArgsConverter at all.
    /// </summary>
    void OnEventRaised(object? sender, object? eventArgs)
    {
        var command = Command;
        var parameter = CommandParameter;
        if (command is not null && command.CanExecute(parameter))
            command.Execute(parameter);
    }
}
