// Stands in for the Forguncy host's API: the command types of the designer's and server's assemblies.
using System.Collections.Generic;
using System.Threading.Tasks;
using Forguncy.Commands;
using ForguncyDataAccess;
using GrapeCity.Forguncy.Plugin;
using GrapeCity.Forguncy.ServerApi;

namespace Forguncy.Commands
{
    public enum CommandScope
    {
        ExecutableInServer
    }
}

namespace GrapeCity.Forguncy.Commands
{
    public abstract class Command
    {
        public abstract CommandScope GetCommandScope();
    }

    public class ExecuteResult
    {
        public int ErrCode { get; set; }
        public string Message { get; set; }
    }

    public interface IServerCommandExecuteContext
    {
        object EvaluateFormula(object formula);
        IUserInfos UserInfos { get; }
        IDataAccess DataAccess { get; }
        object Context { get; }
    }

    public interface ICommandExecutableInServerSide
    {
        ExecuteResult Execute(IServerCommandExecuteContext dataContext);
    }

    public interface ICommandExecutableInServerSideAsync
    {
        Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext);
    }

    public interface IBuilderCommandContext
    {
        IEnumerable<TableInfo> EnumAllTableInfos();
    }

    public interface ICommandEditor
    {
        Command Command { get; set; }
        bool Validate();
    }

    public abstract class CommandDesigner
    {
        public abstract ICommandEditor GetCommandEditor(IBuilderCommandContext context);
    }
}
