using System.Reflection;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Mirodor.Domain;
using Mirodor.Tests.Core.Probe.Commands;
using Mirodor.Tests.Core.Probe.Events;

namespace Mirodor.Tests
{
    /// <summary>
    /// The core framework: the bus, outputs, validation, events, calls between domains by name and
    /// the notification store of a scope. The domains "Probe" and "Other" below stand in for two
    /// domains of the program.
    /// </summary>
    public class CoreTests
    {
        private static ServiceProvider Build()
        {
            var services = new ServiceCollection();
            Register.AddDomain(services);
            // A second registration of the same domain changes nothing (events are not handled twice).
            Register.AddDomain(services);
            return services.BuildServiceProvider();
        }

        [Fact]
        public async System.Threading.Tasks.Task Execute_DispatchesOnRuntimeType_AndOutputsOnTheCommand()
        {
            using var provider = Build();
            using var scope = provider.CreateScope();
            var bus = scope.ServiceProvider.GetRequiredService<ICommandBus>();

            // Typed ICommand, as CompleteCommandHandler re-issues commands; the handler nests one
            // more command of the same type before its own outputs, so handlers must be transient.
            var command = new NumberCommand { Depth = 1 };
            await bus.Execute((ICommand)command);
            Assert.Equal(42, command.Id);
            Assert.Equal("depth 1, inner 41", command.Message);
            Assert.Equal(41, command.Inner.Id);
            Assert.Equal("depth 0, inner ", command.Inner.Message);

            // A plain ICommand without a validator has a handler too; a boxed long lands in an int.
            var plain = new PlainCommand();
            await bus.Execute(plain, CancellationToken.None);
            Assert.Equal(7, plain.Count);
        }

        [Fact]
        public async System.Threading.Tasks.Task Validation_UsesCurrentValues_AndInvalidCommandsReachTheirHandler()
        {
            var command = new NamedCommand();
            Assert.False(command.ValidationResult.IsValid);
            Assert.Equal(new[] { "Name", "Warehouse" }, command.ValidationResult.Errors.Select(e => e.PropertyName));
            Assert.Contains("名称", command.ValidationResult.Errors[0].ErrorMessage);
            Assert.Equal("库房不允许空", command.ValidationResult.Errors[1].ErrorMessage);
            command.Name = "P01";
            command.Warehouse = 1;
            Assert.True(command.ValidationResult.IsValid);

            // Commands cross grain calls: no framework field of the command may be serialized.
            Assert.All(typeof(CommandValidator<NamedCommand>).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public),
                f => Assert.True(f.IsDefined(typeof(NonSerializedAttribute)), f.Name));

            using var provider = Build();
            using var scope = provider.CreateScope();
            var bus = scope.ServiceProvider.GetRequiredService<ICommandBus>();
            var notifications = scope.ServiceProvider.GetRequiredService<INotification>();
            var invalid = new NamedCommand { Warehouse = 3 };
            await bus.Execute(invalid);
            Assert.True(invalid.Handled);
            var failure = Assert.Single(notifications);
            Assert.Equal("Name", failure.PropertyName);
            Assert.Equal("NotEmptyValidator", failure.ErrorCode);
            Assert.Null(failure.AttemptedValue);

            // The other two shapes: with attempted value and error code, and with the token named.
            notifications.Clear();
            await bus.Notify("Barcode", "条码格式不正确", "X1", 500, CancellationToken.None);
            await bus.Notify(message: "空托盘出库", token: CancellationToken.None);
            Assert.Collection(notifications,
                n => Assert.Equal(("Barcode", "条码格式不正确", (object)"X1", (object)500), (n.PropertyName, n.ErrorMessage, n.AttemptedValue, n.ErrorCode)),
                n => Assert.Equal((null, "空托盘出库", null, null), (n.PropertyName, n.ErrorMessage, n.AttemptedValue, n.ErrorCode)));
        }

        [Fact]
        public async System.Threading.Tasks.Task Trigger_ReachesHandlersOfEveryDomain_AndTheirNotificationsReachTheCaller()
        {
            using var provider = Build();
            using var scope = provider.CreateScope();
            var bus = scope.ServiceProvider.GetRequiredService<ICommandBus>();
            var notifications = scope.ServiceProvider.GetRequiredService<INotification>();

            var allowed = new MoveCommand { Barcode = "P01" };
            await bus.Execute(allowed);
            Assert.Equal(new[] { "Other:P01", "Probe:P01" }, allowed.Seen.Order());
            Assert.Equal(1, allowed.Id);
            Assert.Empty(notifications);

            // The other domain vetoes; the handler sees it right after Trigger and so does the caller.
            var vetoed = new MoveCommand { Barcode = "LOCKED" };
            await bus.Execute(vetoed);
            Assert.Equal(2, vetoed.Seen.Count);
            Assert.Equal(0, vetoed.Id);
            Assert.Equal("托盘已锁定", Assert.Single(notifications).ErrorMessage);
        }

        [Fact]
        public async System.Threading.Tasks.Task Invoke_ByName_BindsByPosition_DefaultsTrailing_AndConvertsResults()
        {
            using var provider = Build();
            using var scope = provider.CreateScope();
            var domain = scope.ServiceProvider.GetRequiredService<IDomain>();
            var notifications = scope.ServiceProvider.GetRequiredService<INotification>();

            Assert.Equal(typeof(CoreTests).Assembly, domain["Probe"].Item1);
            // GetCell(string barcode, int? spec = 7, CancellationToken): the spec and token take their defaults.
            Assert.Equal(107, await domain["Probe"].Item2["GetCell"].Invoke<int?>("P01"));
            Assert.Null(await domain["Probe"].Item2["GetCell"].Invoke<int?>("NONE", 1));
            // Task<int?> unwrapped into int, a missing trailing parameter without a default gets default(int).
            Assert.Equal(0, await domain["Other"].Item2["Count"].Invoke<int>((int?)null));
            Assert.Equal(3, await domain["Other"].Item2["Count"].Invoke<int>(3));

            // Not registered in DI, so built from the scope; int into long, (DateTime, DateTime) into
            // (DateTime?, DateTime), dynamic and null arguments; it notifies into the caller's store.
            dynamic original = "A1";
            await domain["Probe"].Item2["Relocate"].Invoke(5, (DateTime.MinValue, DateTime.MaxValue), original, null);
            var note = Assert.Single(notifications);
            Assert.Equal("5|A1|-|" + DateTime.MaxValue.Year, note.ErrorMessage);

            // A class without Handler is no shared service.
            Assert.Throws<KeyNotFoundException>(() => domain["Probe"].Item2["ProbeProxy"]);
        }

        [Fact]
        public async System.Threading.Tasks.Task Notifications_AreOnePerScope_SharedByBusHandlersAndCalls()
        {
            using var provider = Build();
            using var first = provider.CreateScope();
            using var second = provider.CreateScope();

            // Notified by an event handler of another domain and by a call by name, in one scope.
            var command = new MoveCommand { Barcode = "LOCKED" };
            await first.ServiceProvider.GetRequiredService<ICommandBus>().Execute(command);
            await first.ServiceProvider.GetRequiredService<IDomain>()["Probe"].Item2["Relocate"].Invoke(1, (DateTime.Now, DateTime.Now), "B", "C");

            Assert.Equal(2, first.ServiceProvider.GetRequiredService<INotification>().Count());
            Assert.Same(first.ServiceProvider.GetRequiredService<INotification>(), first.ServiceProvider.GetRequiredService<INotification>());
            Assert.Empty(second.ServiceProvider.GetRequiredService<INotification>());
        }
    }
}

namespace Mirodor.Tests.Core.Probe.Commands
{
    public class NumberCommand : CommandValidator<NumberCommand>
    {
        public int Depth { get; set; }
        protected override void Validation() { }
        [Output]
        public int Id { get; private set; }
        public string Message { get; private set; }
        public NumberCommand Inner { get; set; }
    }

    public class PlainCommand : ICommand
    {
        [Output]
        public int Count { get; private set; }
    }

    public class NamedCommand : CommandValidator<NamedCommand>
    {
        public string Name { get; set; }
        public int Warehouse { get; set; }
        public bool Handled { get; set; }
        protected override void Validation()
        {
            RuleFor(r => r.Name, "名称").NotEmpty();
            RuleFor(r => r.Warehouse).NotEmpty().WithMessage("库房不允许空");
        }
    }

    public class MoveCommand : CommandValidator<MoveCommand>
    {
        public string Barcode { get; set; }
        public List<string> Seen { get; } = new();
        protected override void Validation() { RuleFor(r => r.Barcode, "条码").NotEmpty(); }
        [Output]
        public int Id { get; private set; }
    }
}

namespace Mirodor.Tests.Core.Probe.Events
{
    public class MoveExecutingEvent : Mirodor.Domain.Seedwork.Event
    {
        public MoveCommand Command { get; set; }
    }
}

namespace Mirodor.Tests.Core.Probe.CommandHandlers
{
    public sealed class NumberCommandHandler : CommandHandler<NumberCommand>
    {
        private readonly ICommandBus _commandBus;
        public NumberCommandHandler(ICommandBus commandBus) { _commandBus = commandBus; }

        public override async System.Threading.Tasks.Task Handle(NumberCommand command, CancellationToken cancellationToken)
        {
            if (command.Depth > 0)
            {
                command.Inner = new NumberCommand { Depth = command.Depth - 1 };
                await _commandBus.Execute(command.Inner, cancellationToken);
            }
            Output(nameof(NumberCommand.Id), (int?)(41 + command.Depth));
            Output(nameof(NumberCommand.Message), $"depth {command.Depth}, inner {command.Inner?.Id}");
        }
    }

    public sealed class PlainCommandHandler : CommandHandler<PlainCommand>
    {
        public override System.Threading.Tasks.Task Handle(PlainCommand command, CancellationToken cancellationToken)
        {
            Output(nameof(PlainCommand.Count), 7L);
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

    public sealed class NamedCommandHandler : CommandHandler<NamedCommand>
    {
        private readonly ICommandBus _commandBus;
        public NamedCommandHandler(ICommandBus commandBus) { _commandBus = commandBus; }

        public override async System.Threading.Tasks.Task Handle(NamedCommand command, CancellationToken cancellationToken)
        {
            command.Handled = true;
            if (!command.ValidationResult.IsValid) { await _commandBus.Notify(command.ValidationResult, cancellationToken); return; }
        }
    }

    public sealed class MoveCommandHandler : CommandHandler<MoveCommand>
    {
        private readonly ICommandBus _commandBus;
        private readonly INotification _notifications;
        public MoveCommandHandler(ICommandBus commandBus, INotification notifications) { _commandBus = commandBus; _notifications = notifications; }

        public override async System.Threading.Tasks.Task Handle(MoveCommand command, CancellationToken cancellationToken)
        {
            await _commandBus.Trigger(new MoveExecutingEvent { Command = command }, cancellationToken);
            if (_notifications.Any()) return;
            Output(nameof(MoveCommand.Id), 1);
        }
    }
}

namespace Mirodor.Tests.Core.Probe.EventHandlers
{
    public sealed class MoveExecutingEventHandler : Mirodor.Domain.EventHandler<MoveExecutingEvent>
    {
        public override System.Threading.Tasks.Task Handle(MoveExecutingEvent @event, CancellationToken cancellationToken)
        {
            @event.Command.Seen.Add("Probe:" + @event.Command.Barcode);
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}

namespace Mirodor.Tests.Core.Probe.SharedServices
{
    public sealed class GetCell
    {
        public Task<int?> Handler(string barcode, int? spec = 7, CancellationToken cancellationToken = default)
            => System.Threading.Tasks.Task.FromResult(barcode == "NONE" ? null : 100 + spec);
    }

    public sealed class Relocate
    {
        private readonly ICommandBus _commandBus;
        public Relocate(ICommandBus commandBus) { _commandBus = commandBus; }

        public async System.Threading.Tasks.Task Handler(long id, (DateTime?, DateTime) timestamp, dynamic original, string tag)
        {
            await _commandBus.Notify("Relocate", $"{id}|{original}|{tag ?? "-"}|{timestamp.Item2.Year}");
        }
    }

    /// <summary>No Handler: not reachable by name.</summary>
    public sealed class ProbeProxy
    {
        public Task<int?> GetCell(string barcode) => System.Threading.Tasks.Task.FromResult<int?>(null);
    }
}

namespace Mirodor.Tests.Core.Other.EventHandlers
{
    public sealed class MoveExecutingEventHandler_Other : Mirodor.Domain.EventHandler<MoveExecutingEvent>
    {
        private readonly ICommandBus _commandBus;
        public MoveExecutingEventHandler_Other(ICommandBus commandBus) { _commandBus = commandBus; }

        public override async System.Threading.Tasks.Task Handle(MoveExecutingEvent @event, CancellationToken cancellationToken)
        {
            @event.Command.Seen.Add("Other:" + @event.Command.Barcode);
            if (@event.Command.Barcode == "LOCKED") await _commandBus.Notify(nameof(MoveCommand.Barcode), "托盘已锁定", @event.Command.Barcode, cancellationToken: cancellationToken);
        }
    }
}

namespace Mirodor.Tests.Core.Other.SharedServices
{
    public sealed class Count
    {
        public Task<int?> Handler(int? value, int offset) => System.Threading.Tasks.Task.FromResult(value + offset);
    }
}
