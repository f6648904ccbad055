/*
 * Mirrors the server's role list into a chosen table column. ExecuteAsync reads the current roles
 * and the column's existing values, and returns at once when both sets match. Otherwise it deletes
 * stale values and inserts missing ones inside one transaction on the table's connection. The
 * IReferenceTable members report the table and column the command depends on and update them when
 * either is renamed, so TableName and RoleNameColumn follow schema edits.
 */
using Forguncy.Commands;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ForguncyDataAccess;
using GrapeCity.Forguncy.ServerApi;

namespace UserManagementCommands.Commands
{
    [Designer("UserManagementCommands.Commands.SaveRolesToTableCommandDesigner, UserManagementCommands")]
    [Icon("pack://application:,,,/UserManagementCommands;component/Resources/SaveRoleToTable.png")]
    [ResourcesCategory(nameof(Resources.Command_Category_UserManagement))]
    [OrderWeight(800)]
    public class SaveRolesToTableCommand : UserServiceAsyncCommandBase, IReferenceTable
    {
        /// <summary>
        /// Both names are plain strings, kept in step with the schema only through the rename
        /// methods below.
        /// </summary>
        public string TableName { get; set; }
        public string RoleNameColumn { get; set; }

        /// <summary>
        /// Reports exactly one dependency: the table named by TableName, with RoleNameColumn as its
        /// only referenced column.
        /// </summary>
        public IEnumerable<LocatedObject<TableCheckInfo>> GetTableInfo(LocationIndicator location)
        {
            yield return new LocatedObject<TableCheckInfo>(new TableCheckInfo(TableName)
                                                           {
                                                               ColumnNames = new List<string> { RoleNameColumn },
                                                           },
                                                           location);
        }

        /// <summary>
        /// The column is renamed only when it belongs to this command's table, so a same-named
        /// column in another table is left alone.
        /// </summary>
        public void RenameTableColumnName(string tableName, string oldName, string newName)
        {
            if (TableName == tableName)
            {
                if (RoleNameColumn == oldName)
                {
                    RoleNameColumn = newName;
                }
            }
        }

        public void RenameTableName(string oldName, string newName)
        {
            if (TableName == oldName)
            {
                TableName = newName;
            }
        }

        public override string ToString()
        {
            return Resources.UserManagementCommandsCommand_DisplayName_SaveRolesToTableCommand;
        }
        protected override async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext, UserManagerHelper helper)
        {
            // The set drops any duplicate role names returned by GetRoles.
            HashSet<string> roles = new HashSet<string>(dataContext.UserInfos.GetRoles());

            List<Dictionary<object, object>> curRoles = await dataContext
                                                              .DataAccess.GetTableDataAsync(this.TableName,
                                                                                            new List<object>
                                                                                            {
                                                                                                new BindingInfo
                                                                                                {
                                                                                                    TableName = this.TableName,
                                                                                                    ColumnName = this.RoleNameColumn
                                                                                                }
                                                                                            }, null, null, null);
            // Each row dictionary holds the single bound column, so First() picks its value.
            // Values become strings and null cells stay null. Duplicates collapse, so rows A, A, C
            // give {A, C}.
            HashSet<string> cachedRoles = new HashSet<string>(curRoles.Select(i => i.First()).Select(i => i.Value?.ToString()));

            //角色没有变更则不操作
            if (cachedRoles.SetEquals(roles))
            {
                return new ExecuteResult();
            }

            IDataAccess dataAccess = dataContext.DataAccess;

            // The transaction is opened on the table's connection string, and that same string is
            // passed to commit and rollback.
            string connection = dataAccess.GetConnectionString(TableName);
            dataAccess.BeginTransaction(connection);

            try
            {
                // Null cells are deleted with the _nullKeyWord placeholder as the condition value,
                // and null is then removed from the set so the next loop does not issue a second
                // delete for it.
                if (cachedRoles.Contains(null))
                {
                    await dataAccess.DeleteTableDataAsync(TableName, new ColumnValuePair
                                                                      {
                                                                          SqlCondition =new GeneralCESqlCondition(new BindingInfo(TableName, RoleNameColumn), _nullKeyWord)
                                                                      });
                    cachedRoles.Remove(null);
                }

                // Worked example: roles {A, B} and table values {A, C, null} give a delete of the
                // null rows, a delete of C and an insert of B, while A is untouched.
                foreach (string curRole in cachedRoles)
                {
                    if (!roles.Contains(curRole))
                    {
                        await dataAccess.DeleteTableDataAsync(TableName, new ColumnValuePair
                                                                          {
                                                                              SqlCondition =
                                                                                  new GeneralCESqlCondition(new BindingInfo(TableName, RoleNameColumn),
                                                                                                          curRole)
                                                                          });
                    }
                }

                foreach (string role in roles)
                {
                    if (!cachedRoles.Contains(role))
                    {
                        await dataAccess.AddTableDataAsync(TableName, new Dictionary<string, object>
                                                                      {
                                                                          {RoleNameColumn, role}
                                                                      });
                    }
                }

                dataAccess.CommitTransaction(connection);
            }
            catch (Exception)
            {
                dataAccess.RollbackTransaction(connection);
                throw;
            }
            
            return new ExecuteResult();
        }
    }
}
