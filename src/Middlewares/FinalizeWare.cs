/*
 * Mutation middleware that runs follow-up work only after the rest of the pipeline completes
 * without throwing. It first runs the optional buffered-message finalize action, then performs
 * automatic registration for project owners when the context carries that argument. An exception
 * from next skips both steps.
 */
using Briraria.Platform.Middleware;
using Briraria.Platform.Storage.Middleware;
using System;
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Middlewares
{
    public class FinalizeWare : IMiddleware<MutationContext>
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly MutationHelperService _mutationHelperService;

        public FinalizeWare(IServiceProvider serviceProvider, MutationHelperService mutationHelperService)
        {
            _serviceProvider = serviceProvider;
            _mutationHelperService = mutationHelperService;
        }

        public async Task InvokeAsync(MutationContext context, Delegate<MutationContext> next)
        {
            await next.Invoke(context);

            // выполняем после сохранения данных
            await InvokeBufMessageActionAsync(context);

            // PrjAutoReg runs after the buffered-message step, and it still runs under a split
            // head-logic pass, which only the other step checks.
            if (context.TryGetValue<CustomArgumentPrjAutoReg>(out var customArgumentPrjAutoReg))
            {
                // Создание регистрационных записей для всех владельцев
                // Если владелец является константой входного контроля, то создаем регитсрационные записи для каждого из владельцев этого списка -- NetConst2PrList
                await _mutationHelperService.PrjAutoRegAsync(customArgumentPrjAutoReg.PrjRc, context);
            }
        }

        /// <summary>
        /// The finalize action is called only when all of these hold: there is no split head-logic
        /// pass, a buffered-message argument is present with a nonzero IsnBufMessage, and its Id
        /// has a value. Example: IsnBufMessage 7 with a null Id returns without calling the action.
        /// </summary>
        public async Task InvokeBufMessageActionAsync(MutationContext context)
        {
            // Можно не вызывать если SplitLogic, факт этого произойдет потом.
            if (context.TryGetValue<CustomArgumentPassFromHeadLogic>(out var customArgumentPassFromHeadLogic)
                && customArgumentPassFromHeadLogic.SplitLogic)
            {
                return;
            }

            if (!context.TryGetValue<CustomArgumentRegisterFromBufMessage>(out var customArgumentRegisterFromBufMessage)
                || customArgumentRegisterFromBufMessage.IsnBufMessage == 0)
            {
                return;
            }

            if (!customArgumentRegisterFromBufMessage.Id.HasValue)
            {
                return;
            }

            // The action is resolved at call time with GetService, which returns null when no
            // IFinalizeBufMessageAction is registered.
            var finalizeBufMessageAction = _serviceProvider.GetService<IFinalizeBufMessageAction>();

            if (finalizeBufMessageAction != null) // если объявленого Action'а нет - пропускаем.
            {
                await finalizeBufMessageAction.FinalizeActionAsync(customArgumentRegisterFromBufMessage.Id.Value,
                    customArgumentRegisterFromBufMessage.IsnBufMessage);
            }
        }
    }
}
