/*
 * Three abstract bases for server-side commands, one synchronous and two asynchronous. Each marks
 * its command as server-executable and forwards the host's single-argument call to a protected
 * overload. That overload also receives a UserManagerHelper built from dataContext.UserInfos. The
 * two asynchronous bases have the same members, except that UserServiceAsyncCommandBase also
 * exposes the _nullKeyWord placeholder used by SaveRolesToTableCommand.
 */
using Forguncy.Commands;
using GrapeCity.Forguncy.Commands;
using System.Threading.Tasks;

namespace UserManagementCommands.Commands
{
    public abstract class UserServiceCommandBase : Command, ICommandExecutableInServerSide
    {
        /// <summary>
        /// Condition value that stands for a null cell when matching table rows; being static, one
        /// instance is shared by every subclass.
        /// </summary>
        public static readonly string _nullKeyWord = "%Null%";

        protected abstract ExecuteResult Execute(IServerCommandExecuteContext dataContext, UserManagerHelper helper);

        public override CommandScope GetCommandScope()
        {
            return CommandScope.ExecutableInServer;
        }

        public ExecuteResult Execute(IServerCommandExecuteContext dataContext)
        {
            // A fresh helper is created on every call, so no helper state carries over between
            // executions.
            return Execute(dataContext, new UserManagerHelper(dataContext.UserInfos));
        }
    }

    public abstract class UserServiceAsyncCommandBase : Command, ICommandExecutableInServerSideAsync
    {
        public static readonly string _nullKeyWord = "%Null%";

        protected abstract Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext, UserManagerHelper helper);

        public override CommandScope GetCommandScope()
        {
            return CommandScope.ExecutableInServer;
        }

        public Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext)
        {
            return ExecuteAsync(dataContext, new UserManagerHelper(dataContext.UserInfos));
        }
    }

    public abstract class UserServiceCommandBaseAsync : Command, ICommandExecutableInServerSideAsync
    {
        protected abstract Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext, UserManagerHelper helper);

        public override CommandScope GetCommandScope()
        {
            return CommandScope.ExecutableInServer;
        }

        public Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext)
        {
            return ExecuteAsync(dataContext, new UserManagerHelper(dataContext.UserInfos));
        }
    }
}
