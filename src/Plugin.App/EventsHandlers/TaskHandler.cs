/*
 * Runs tasks sent from the terminal service: a guest check-in on an order and a bonus write-off on
 * an order. The constructor subscribes OnCheckin to "guest_checkin" tasks and OnWriteOff to
 * "write_off_points" tasks. Both handlers load the order by id, report every failure back as an
 * Error task result through SendTaskFailedWithLog, and report success as Finished with a result
 * object. Check-in adds the SailPlay user to the order, then gets the loyalty calculation and
 * applies any requested write-off. ApplyWriteOff is shared by both tasks and caps the spend at the
 * maximum the loyalty service allows.
 */
using Autofac;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models.Tasks;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Terminals;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Обработка заданий с терминала
    /// </summary>
    [Precreation]
    public sealed class TaskHandler : IEventsHandler, IDisposable
    {
        private readonly IOperationService _operationService;
        private readonly IOrderUserService _orderUserService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly ITerminalService _terminalService;
        private readonly ILogger _logger;
        private readonly ILifetimeScope _scope;

        public TaskHandler(
            ILifetimeScope scope,
            IOperationService operationService,
            ITerminalService terminalService,
            IOrderUserService orderUserService,
            ISailPlayUserService sailPlayUserService,
            ILogger logger)
        {
            _scope = scope;
            _terminalService = terminalService;
            _operationService = operationService;
            _orderUserService = orderUserService;
            _sailPlayUserService = sailPlayUserService;
            _logger = logger;

            // The task names tie each payload type to its handler; a task with another name is not
            // handled here.
            _terminalService.SubscribeTaskCreated<GuestCheckinPayload>("guest_checkin", OnCheckin);
            _terminalService.SubscribeTaskCreated<WriteOffPayload>("write_off_points", OnWriteOff);
        }
        /// <summary>
        /// Resolved from the scope on every access.
        /// </summary>
        public ILoyaltySailPlayService LoyaltyService=>_scope.Resolve<ILoyaltySailPlayService>();
        private void OnCheckin(TerminalTask<GuestCheckinPayload> task)
        {
            try
            {
                var currentOrder = _operationService.GetOrderById(task.Payload.OrderId);
                if (currentOrder == null)
                {
                    SendTaskFailedWithLog(task.Id, task.Method, $"Не удалось найти заказ по Id:{task.Payload.OrderId}");
                    return;
                }

                Clients.SailPlay.Models.UserData userData;
                // A non-blank phone is used even when a card is also given; the card is used only
                // without a phone.
                if (!string.IsNullOrWhiteSpace(task.Payload.GuestPhone))
                {
                    userData = _sailPlayUserService.GetUserDataByPhone(task.Payload.GuestPhone);
                }
                else if (!string.IsNullOrWhiteSpace(task.Payload.GuestCard))
                {
                    userData = _sailPlayUserService.GetUserData(task.Payload.GuestCard);
                }
                else
                {
                    SendTaskFailedWithLog(task.Id, task.Method, "Информация о госте не была передана, чекин не будет выполнен");
                    return;
                }

                if (userData == null)
                {
                    SendTaskFailedWithLog(task.Id, task.Method, "Не удалось получить информацию о госте, чекин не будет выполнен");
                    return;
                }

                // The user is added before GetCalc, so the calculation covers the order with this
                // guest attached.
                _orderUserService.AddUser(currentOrder, userData, _operationService);

                var calc = LoyaltyService.GetCalc(currentOrder);

                var result = new GuestCheckinResult
                {
                    CalcData = calc,
                    WriteOffResult = ApplyWriteOff(currentOrder, task.Payload.BonusesSpend, task.Payload.IsBonusesSpendMax)
                };

                // The completion call is not awaited; the handler returns without waiting for the
                // terminal service.
                _terminalService.TaskCompleteAsync(task.Id, TerminalTaskStatus.Finished, result);
            }
            catch (Exception e)
            {
                // Any exception, including one from the loyalty service, is reported to the
                // terminal as the task's error message.
                SendTaskFailedWithLog(task.Id, task.Method, e.Message);
            }
        }

        private void OnWriteOff(TerminalTask<WriteOffPayload> task)
        {
            try
            {
                var currentOrder = _operationService.GetOrderById(task.Payload.OrderId);
                if (currentOrder == null)
                {
                    SendTaskFailedWithLog(task.Id, task.Method, $"Не удалось найти заказ по Id:{task.Payload.OrderId}");
                    return;
                }

                // Zero or a negative BonusesSpend without the max flag counts as no request, and
                // the task fails.
                var isWriteOffRequested = task.Payload.IsBonusesSpendMax || task.Payload.BonusesSpend > 0;
                if (!isWriteOffRequested)
                {
                    SendTaskFailedWithLog(task.Id, task.Method, "В теле запроса не было информации о списании");
                    return;
                }

                var result = ApplyWriteOff(currentOrder, task.Payload.BonusesSpend, task.Payload.IsBonusesSpendMax);
                _terminalService.TaskCompleteAsync(task.Id, TerminalTaskStatus.Finished, result);
            }
            catch (Exception e)
            {
                SendTaskFailedWithLog(task.Id, task.Method, e.Message);
            }
        }

        /// <summary>
        /// Works out the points to spend and registers them as provisional points on the order;
        /// returns null when nothing was asked for.
        /// </summary>
        private WriteOffResult ApplyWriteOff(IOrder order, decimal bonusesSpend, bool isBonusesSpendMax)
        {
            // The order is read again by id so the calculation sees its current state, e.g. after
            // check-in has just added the user.
            order = _operationService.GetOrderById(order.Id);
            var bonusesSpendMax = LoyaltyService.GetPointsMax(order);

            string warnMsg = null;

            if (bonusesSpend > 0)
            {
                // Example: 500 requested with a maximum of 300 spends 300 and returns a warning
                // naming both numbers.
                if (bonusesSpendMax < bonusesSpend)
                {
                    warnMsg = $"В таске списания запрошено большее количество бонусов ({bonusesSpend}) чем доступно ({bonusesSpendMax})";
                    bonusesSpend = bonusesSpendMax;
                    _logger.Error(warnMsg);
                }
            }
            else if (isBonusesSpendMax)
            {
                bonusesSpend = bonusesSpendMax;
            }
            else
            {
                return null;
            }

            // Provisional points are added with the capped amount, which can be zero when the
            // maximum is zero.
            LoyaltyService.AddProvisionalPoints(bonusesSpend, order, false);

            return new WriteOffResult
            {
                BonusesSpend = bonusesSpend,
                WarnMessage = warnMsg
            };
        }

        /// <summary>
        /// Logs the failure with the task name, then completes the task with Error status and the
        /// same message.
        /// </summary>
        private void SendTaskFailedWithLog(Guid taskId, string taskName, string errorMessage)
        {
            _logger.WithoutSentry().Error("task {TaskName}, error message: {Message}", taskName, errorMessage);
            _terminalService.TaskCompleteAsync(taskId, TerminalTaskStatus.Error, new TaskFailedResult
            {
                ErrorMessage = errorMessage
            });
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
