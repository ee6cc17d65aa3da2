/*
 * Defines persistence for tasks: lookups by id, cell, barcode or request number, creation and
 * deletion, state and link updates, and several station and stock queries. The transfer handlers
 * use HasTask to refuse a barcode that already has a task and CreateTask to store a new transfer
 * and get its id. When a task starts running, they use GetTask, UpdateStatus and
 * UpdateTransitPlace.
 */
using Mirodor.Domain.Task.Enums;
using Mirodor.Domain.Task.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mirodor.Domain.Task.Repositories
{
    public interface ITaskRepository
    {
        /// <summary>
        /// Queries by origin and destination id, either of which may be null.
        /// </summary>
        Task<bool> HasTask(int? original, int? destination);
        /// <summary>
        /// Both group filters default to null; the transfer handler passes only the barcode.
        /// </summary>
        Task<bool> HasTask(String barcode, String originalGroup = default, String destinationGroup = default);
        /// <summary>
        /// The relocate handler tolerates a null result here.
        /// </summary>
        Task<Models.Task> GetTask(int id);
        Task<Models.Task> GetTask(Cell cell);
        Task<IEnumerable<Models.Task>> GetFollows(int id);
        /// <summary>
        /// Returns the id of the stored task, which the transfer handler publishes as its output.
        /// </summary>
        Task<int> CreateTask(Models.Task task);
        System.Threading.Tasks.Task DeleteTask(int id);
        /// <summary>
        /// Takes the old and new task id, in that order.
        /// </summary>
        System.Threading.Tasks.Task UpdatePrevious(int old, int @new);
        /// <summary>
        /// Message defaults to null, so callers such as the relocate handler can set a state alone.
        /// </summary>
        System.Threading.Tasks.Task UpdateStatus(int id, TaskState state, String message = default);

        Task<bool> HasTaskByRequestno(string requestno);

        Task<Models.Task> GetTaskByBarcode(string barcode);

        /// <summary>
        /// The relocate handler passes the integer form of the out-station group as the transit
        /// place.
        /// </summary>
        System.Threading.Tasks.Task UpdateTransitPlace(int id, int transitPlace);

        Task<int> GetOutAreaFromItem(string itemCode, string lineCode);

        Task<string> GetBypassTag(string barcode);

        Task<bool> HasOutput(int task);

        /// <summary>
        /// Takes the task id first, then the priority value.
        /// </summary>
        System.Threading.Tasks.Task SetPriority(int id, int priority);

        /// <summary>
        /// 查询某托盘上货物的任务
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        Task<IEnumerable<StockLine>> GetLines(string barcode);
        /// <summary>
        /// 设置任务的异常状态
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="status"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task SetErrorStatus(string barcode, string status, string message);
        /// <summary>
        /// 根据订单号获取线体库存数据
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        Task<IEnumerable<StockLine>> GetStorageLinesForOrderNo(string orderNo);

        /// <summary>
        /// 任务结果回告
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<Models.Task>> GetTaskByRequestNo(string requestNo);
        /// <summary>
        /// 区域出库对接设备上的托盘数量
        /// </summary>
        /// <param name="device">设备标签</param>
        /// <returns></returns>
        Task<int> GetPalletOutManageCount(string device);
        /// <summary>
        /// 判断新托盘是否为预搬运如果是则返回true
        /// </summary>
        /// <param name="device"></param>
        /// <param name="goodsId"></param>
        /// <returns></returns>
        Task<bool> HasMovePalletFromLaXian(string device, int goodsId);

        /// <summary>
        /// 锁库任务和取消的任务关联
        /// </summary>
        /// <param name="id">任务id</param>
        /// <returns></returns>
        Task<IEnumerable<Models.Task>> GetCancelFollows(int id);
        /// <summary>
        /// 查询不在执行状态其他关联任务
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<Models.Task>> GetRepairFollowed();
        /// <summary>
        /// 修改Task表中barcode
        /// </summary>
        /// <param name="originalStockBarcode"></param>
        /// <param name="newStockBarcode"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task ReSetStockBarcode(string originalStockBarcode, string newStockBarcode);
        /// <summary>
        /// 质量监测通知
        /// </summary>
        /// <returns></returns>
        Task<bool> HasAGVInput();
        /// <summary>
        /// Takes a station id and returns a barcode string.
        /// </summary>
        Task<string> GetStockbarcode(int station);
        System.Threading.Tasks.Task RemoveAGVInput();
        /// <summary>
        /// 查询是否有托盘开始拆码垛
        /// </summary>
        /// <param name="goodsid">托盘id</param>
        /// <returns></returns>
        Task<bool> IsPallet(int goodsid);
    }
}
