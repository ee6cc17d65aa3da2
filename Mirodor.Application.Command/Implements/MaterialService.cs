/*
 * Provides create, modify and delete operations for materials, categories and safety-stock
 * entries. Each operation turns its input into a command and runs it on the shared command bus.
 * Creates and modifies map the view model with AutoMapper. Deletes wrap the id list directly.
 * After the awaited Execute, results are read back from the command or from the first entry in the
 * injected notification collection. Deletes never consult the notifications.
 */
using AutoMapper;
using Mirodor.Application.Command.Interfaces;
using Mirodor.Application.Command.ViewModels;
using Mirodor.Domain;
using Mirodor.Domain.Material.Commands;

namespace Mirodor.Application.Command.Implements;

public class MaterialService : IMaterialService
{
    private readonly ICommandBus _bus;
    private readonly IMapper _mapper;
    private readonly INotification _notifications;

    public MaterialService(ICommandBus bus, IMapper mapper, INotification notifications)
    {
        _bus = bus;
        _mapper = mapper;
        _notifications = notifications;
    }

    public async Task<(int, Failure)> CreateMaterial(Material material)
    {
        var command = _mapper.Map<CreateMaterialCommand>(material);
        await _bus.Execute(command);

        // command.Id is read only after Execute, so it holds whatever value the command carries
        // once handling is done. The failure is null when nothing was reported.
        return (command.Id, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<(bool, Failure)> ModifyMaterial(Material material)
    {
        var command = _mapper.Map<ModifyMaterialCommand>(material);
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        // The bool is true exactly when the notification collection has no entries, so it is
        // always the inverse of whether a failure is returned.
        return (failure == null, (Failure)failure);
    }

    public async Task<IEnumerable<int>> DeleteMaterial(IEnumerable<int> id)
    {
        var command = new DeleteMaterialCommand { Id = id };
        await _bus.Execute(command);

        // Returns the command's Id collection. This is the caller's sequence unless handling
        // reassigned the property. No Failure is available to the caller here.
        return command.Id;
    }

    #region 类别
    /// <summary>
    /// Follows the same map, execute, and read-back pattern as CreateMaterial, returning the
    /// command's Id alongside the first notification.
    /// </summary>
    public async Task<(int, Failure)> CreateCategory(Category category)
    {
        var command = _mapper.Map<CreateCategoryCommand>(category);
        await _bus.Execute(command);

        return (command.Id, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<(bool, Failure)> ModifyCategory(Category category)
    {
        var command = _mapper.Map<ModifyCategoryCommand>(category);
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }

    public async Task<IEnumerable<int>> DeleteCategory(IEnumerable<int> id)
    {
        var command = new DeleteCategoryCommand { Id = id };
        await _bus.Execute(command);

        return command.Id;
    }
    #endregion

    #region 安全库存
    /// <summary>
    /// Safety-stock entries use the same create pattern. The returned Id comes from the command
    /// after execution.
    /// </summary>
    public async Task<(int, Failure)> CreateSafety(Safety safety)
    {
        var command = _mapper.Map<CreateSafetyCommand>(safety);
        await _bus.Execute(command);

        return (command.Id, (Failure)_notifications.FirstOrDefault());
    }

    public async Task<(bool, Failure)> ModifySafety(Safety safety)
    {
        var command = _mapper.Map<ModifySafetyCommand>(safety);
        await _bus.Execute(command);

        var failure = _notifications.FirstOrDefault();
        return (failure == null, (Failure)failure);
    }

    /// <summary>
    /// As with the other deletes, only the command's Id collection is returned and notifications
    /// are ignored.
    /// </summary>
    public async Task<IEnumerable<int>> DeleteSafety(IEnumerable<int> id)
    {
        var command = new DeleteSafetyCommand { Id = id };
        await _bus.Execute(command);

        return command.Id;
    }
    #endregion
}
