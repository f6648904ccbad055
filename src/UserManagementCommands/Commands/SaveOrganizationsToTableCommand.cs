/*
 * Copies the server's organization tree and its memberships into two tables chosen in the
 * designer: one row per organization, and one row per organization path and user pair.
 * ExecuteAsync flattens the server tree into a dictionary keyed by full path and reads both tables
 * into dictionaries with the same keys. It then diffs them into delete, new and update lists;
 * memberships are keyed on both sides as path + "|" + user name. Writes run inside transactions
 * opened per distinct connection string, in this order: clean up empty-key rows, deletes, inserts,
 * updates, then commit. Any failure rolls back and rethrows. The table and column name properties
 * feed every step and are kept in line with designer renames through the IReferenceTable members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ForguncyDataAccess;
using UserManagementCommands.Commands;
using UserManagementCommands.Editors;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using GrapeCity.Forguncy.ServerApi;

namespace UserManagementCommands.Commands
{
    [System.ComponentModel.Designer("UserManagementCommands.Commands.SaveOrganizationsToTableCommandDesigner, UserManagementCommands")]
    [Icon("pack://application:,,,/UserManagementCommands;component/Resources/SaveOrganizationToTable.png")]
    [ResourcesCategory(nameof(Resources.Command_Category_UserManagement))]
    [OrderWeight(1100)]
    public class SaveOrganizationsToTableCommand : UserServiceAsyncCommandBase, IReferenceTable
    {
        /// <summary>
        /// These plain name strings, set in the designer, drive every read, write, SQL condition
        /// and rename below.
        /// </summary>
        public string OrganizationTableName { get; set; }


        public string OrganizationNameColumn { get; set; }
        public string OrganizationPathColumn { get; set; }
        public string ParentOrganizationPathColumn { get; set; }
        public string OrganizationLevelNameColumn { get; set; }

        /// <summary>
        /// The member table's row identity is the pair of MemberOrganizationPathColumn and
        /// MemberUserNameColumn. Updates rewrite only the leader and role columns.
        /// </summary>
        public string OrganizationMemberTableName { get; set; }

        public string MemberUserNameColumn { get; set; }
        public string MemberOrganizationPathColumn { get; set; }

        public string MemberIsLeaderColumn { get; set; }
        public string MemberOrganizationRoleColumn { get; set; }

        /// <summary>
        /// Yields two checks, the organization table first and then the member table. Each lists
        /// the four columns this command reads and writes, tagged with the given location.
        /// </summary>
        public IEnumerable<LocatedObject<TableCheckInfo>> GetTableInfo(LocationIndicator location)
        {
            yield return new LocatedObject<TableCheckInfo>(new TableCheckInfo(OrganizationTableName)
            {
                ColumnNames = new List<string>()
                {
                    OrganizationNameColumn,
                    OrganizationLevelNameColumn,
                    OrganizationPathColumn,
                    ParentOrganizationPathColumn,
                }
            }, location);
            yield return new LocatedObject<TableCheckInfo>(new TableCheckInfo(OrganizationMemberTableName)
            {
                ColumnNames = new List<string>()
                {
                    MemberUserNameColumn,
                    MemberOrganizationPathColumn,
                    MemberIsLeaderColumn,
                    MemberOrganizationRoleColumn,
                }
            }, location);
        }

        /// <summary>
        /// Renames a column only inside the matching table. Because of the else-if, when both table
        /// properties hold the same name, only the organization-table columns are renamed. Each
        /// column property is compared separately, so every property equal to oldName is updated.
        /// </summary>
        public void RenameTableColumnName(string tableName, string oldName, string newName)
        {
            if (OrganizationTableName == tableName)
            {
                if (OrganizationNameColumn == oldName)
                {
                    OrganizationNameColumn = newName;
                }

                if (OrganizationPathColumn == oldName)
                {
                    OrganizationPathColumn = newName;
                }

                if (OrganizationLevelNameColumn == oldName)
                {
                    OrganizationLevelNameColumn = newName;
                }

                if (ParentOrganizationPathColumn == oldName)
                {
                    ParentOrganizationPathColumn = newName;
                }
            }
            else if (OrganizationMemberTableName == tableName)
            {
                if (MemberUserNameColumn == oldName)
                {
                    MemberUserNameColumn = newName;
                }

                if (MemberOrganizationPathColumn == oldName)
                {
                    MemberOrganizationPathColumn = newName;
                }

                if (MemberOrganizationRoleColumn == oldName)
                {
                    MemberOrganizationRoleColumn = newName;
                }

                if (MemberIsLeaderColumn == oldName)
                {
                    MemberIsLeaderColumn = newName;
                }
            }
        }

        /// <summary>
        /// Unlike column renames, the two table properties are checked independently, so both are
        /// renamed when they name the same table.
        /// </summary>
        public void RenameTableName(string oldName, string newName)
        {
            if (OrganizationTableName == oldName)
            {
                OrganizationTableName = newName;
            }

            if (OrganizationMemberTableName == oldName)
            {
                OrganizationMemberTableName = newName;
            }
        }

        public override string ToString()
        {
            return Resources.UserManagementCommandsCommand_DisplayName_SaveOrganizationsToTableCommand;
        }

        /// <summary>
        /// Reads the server tree and both tables, then diffs them. It returns early when nothing
        /// differs; otherwise it applies deletes, inserts and updates in one transaction per
        /// connection.
        /// </summary>
        protected override async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext context, UserManagerHelper helper)
        {
            // The result is treated as a tree: child organizations are reached through
            // SubOrganizations by the recursive conversion below.
            var newOrgInfos = context.UserInfos.GetOrganizations();

            //构建组织机构树
            var dataAccess = context.DataAccess;

            // Conversion assigns each organization its full slash-joined path. BuildOrgInfoDic
            // then flattens every level into one dictionary keyed by that path.
            var serverOrgInfos = ConvertToOrganizationInfoList(newOrgInfos);
            var organizationInfosDic = new Dictionary<string, OrganizationInfo>();
            BuildOrgInfoDic(serverOrgInfos, organizationInfosDic);

            var orgTable = await dataAccess.GetTableDataAsync(OrganizationTableName, GetBindingInfoOfOrgTable());
            // The dictionary is keyed by path. It skips rows with a null or empty path, and a
            // repeated path keeps the last row read.
            var dbOrgInfoDic = GetCacheOrgTableDic(orgTable);
            var orgTableUpdateInfo = GetOrgUpdateInfo(dbOrgInfoDic, organizationInfosDic);
            // A count mismatch means some rows were skipped or collapsed. For example, 5 rows
            // where one has no path give 4 entries, which sets HasEmptyRow and triggers the
            // cleanup delete below.
            if (dbOrgInfoDic.Count != orgTable.Count)
            {
                orgTableUpdateInfo.HasEmptyRow = true;
            }

            var orgMemberTable = await dataAccess.GetTableDataAsync(OrganizationMemberTableName, GetBindingInfoOfOrgMemberTable());
            var dbMemberInfoDic = GetCacheOrgMemberTableDic(orgMemberTable);
            // The server-side member dictionary is built from the flattened organizations, so it
            // uses the same path + "|" + user keys as the table dictionary.
            var serverMemberInfoDic = GetServerOrgMemberDic(organizationInfosDic);
            var memberTableUpdateInfo = GetMemberUpdateInfo(dbMemberInfoDic, serverMemberInfoDic);
            // Member rows missing a path or a user name are left out of the dictionary, so the
            // counts differ and the cleanup flag is set.
            if (dbMemberInfoDic.Count != orgMemberTable.Count)
            {
                memberTableUpdateInfo.HasEmptyRow = true;
            }

            //如果没有任何变化，则不需要进行更新操作
            if (orgTableUpdateInfo.DeleteItems.Count == 0 && orgTableUpdateInfo.UpdateItems.Count == 0 && orgTableUpdateInfo.NewItems.Count == 0 &&
                memberTableUpdateInfo.DeleteItems.Count == 0 && memberTableUpdateInfo.UpdateItems.Count == 0 && memberTableUpdateInfo.NewItems.Count == 0)
            {
                // HasEmptyRow is not part of this check. Empty-key rows are only cleaned up on a
                // run that also has at least one delete, insert or update.
                return new ExecuteResult();
            }

            var orgTableConnection = dataAccess.GetConnectionString(OrganizationTableName);
            var memberTableConnection = dataAccess.GetConnectionString(OrganizationMemberTableName);
            // Each table can sit behind its own connection string. A second transaction is opened
            // only when the strings differ, so the same connection is never begun twice.
            dataAccess.BeginTransaction(orgTableConnection);
            if (orgTableConnection != memberTableConnection)
            {
                dataAccess.BeginTransaction(memberTableConnection);
            }

            try
            {
                // Cleanup runs first and clears organization rows whose path column meets the
                // condition built from _nullKeyWord.
                if (orgTableUpdateInfo.HasEmptyRow)
                {
                    await dataAccess.DeleteTableDataAsync(OrganizationTableName, new ColumnValuePair()
                    {
                        SqlCondition = new GeneralCESqlCondition(new BindingInfo(OrganizationTableName, OrganizationPathColumn), _nullKeyWord)
                    });
                }

                // For member rows, the path column and the user name column must both meet that
                // condition (RelationType.And).
                if (memberTableUpdateInfo.HasEmptyRow)
                {
                    await dataAccess.DeleteTableDataAsync(OrganizationMemberTableName, new ColumnValuePair()
                    {
                        SqlCondition = new RelationSqlCondition()
                        {
                            Condition1 = new GeneralCESqlCondition(new BindingInfo(OrganizationMemberTableName, MemberOrganizationPathColumn), _nullKeyWord),
                            Condition2 = new GeneralCESqlCondition(new BindingInfo(OrganizationMemberTableName, MemberUserNameColumn), _nullKeyWord),
                            RelationType = RelationType.And,
                        }
                    });
                }

                //首先删除数据
                foreach (var org in orgTableUpdateInfo.DeleteItems)
                {
                    // DeleteItems holds path strings only, so each stale organization is removed
                    // by matching its path column.
                    await dataAccess.DeleteTableDataAsync(OrganizationTableName, new ColumnValuePair()
                    {
                        SqlCondition = new GeneralCESqlCondition(new BindingInfo(OrganizationTableName, OrganizationPathColumn), org)
                    });
                }

                //首先删除数据
                foreach (var member in memberTableUpdateInfo.DeleteItems)
                {
                    // Member delete keys are split back into path and user name by the
                    // single-string overload.
                    await dataAccess.DeleteTableDataAsync(OrganizationMemberTableName, new ColumnValuePair()
                    {
                        SqlCondition = GetOrganizationMemberSqlCondition(member)
                    });
                }

                //新增数据
                foreach (var org in orgTableUpdateInfo.NewItems)
                {
                    // A new organization gets all four columns. A top-level organization's parent
                    // path is the default parentPath from ConvertToOrganizationInfoList.
                    await dataAccess.AddTableDataAsync(OrganizationTableName, new Dictionary<string, object>()
                    {
                        {OrganizationPathColumn , org.OrganizationPath},
                        {ParentOrganizationPathColumn , org.ParentOrganizationPath},
                        {OrganizationNameColumn , org.OrganizationName},
                        {OrganizationLevelNameColumn , org.OrganizationLevelName}
                    });
                }

                //新增数据
                foreach (var member in memberTableUpdateInfo.NewItems)
                {
                    // The membership row is written from the server-side MemberInfo, with its path
                    // taken from the flattened dictionary key.
                    await dataAccess.AddTableDataAsync(OrganizationMemberTableName, new Dictionary<string, object>()
                    {
                        {MemberOrganizationPathColumn, member.OrgPath },
                        {MemberUserNameColumn , member.UserName},
                        {MemberIsLeaderColumn , member.IsLeader},
                        {MemberOrganizationRoleColumn , member.Role},
                    });
                }

                //修改数据
                foreach (var org in orgTableUpdateInfo.UpdateItems)
                {
                    // The row is matched where the path column equals the organization's path.
                    // Only level name, name and parent path are rewritten, because the path is the
                    // key and never changes in an update.
                    await dataAccess.UpdateTableDataAsync(OrganizationTableName, new ColumnValuePair()
                    {
                        ColumnName = OrganizationPathColumn,
                        Value = org.OrganizationPath
                    }, new Dictionary<string, object>()
                    {
                        {OrganizationLevelNameColumn , org.OrganizationLevelName},
                        {OrganizationNameColumn, org.OrganizationName },
                        {ParentOrganizationPathColumn , org.ParentOrganizationPath}
                    });
                }

                //修改数据
                foreach (var member in memberTableUpdateInfo.UpdateItems)
                {
                    // The row is matched on path and user name, and only the leader flag and role
                    // are rewritten.
                    await dataAccess.UpdateTableDataAsync(OrganizationMemberTableName, new ColumnValuePair()
                    {
                        SqlCondition = GetOrganizationMemberSqlCondition(member.OrgPath, member.UserName)
                    }, new Dictionary<string, object>()
                    {
                        {MemberIsLeaderColumn , member.IsLeader},
                        {MemberOrganizationRoleColumn, member.Role },
                    });
                }

                // The organization connection is committed first, then the member connection if it
                // is a separate one.
                dataAccess.CommitTransaction(orgTableConnection);
                if (orgTableConnection != memberTableConnection)
                {
                    dataAccess.CommitTransaction(memberTableConnection);
                }
            }
            catch (Exception)
            {
                // Any exception in the try block, including a failed commit, rolls back every
                // transaction that was opened. The original exception is then rethrown.
                dataAccess.RollbackTransaction(orgTableConnection);
                if (orgTableConnection != memberTableConnection)
                {
                    dataAccess.RollbackTransaction(memberTableConnection);
                }

                throw;
            }

            return new ExecuteResult();
        }

        /// <summary>
        /// Recursively turns the server tree into records with full paths. For example, top-level
        /// "Sales" with child "East" gives path "Sales" and path "Sales/East", whose parent path is
        /// "Sales".
        /// </summary>
        private List<OrganizationInfo> ConvertToOrganizationInfoList(List<GrapeCity.Forguncy.ServerApi.OrganizationInfo> tree, string parentPath = "")
        {
            var pathSeparator = "/";

            var result = new List<OrganizationInfo>();
            if (tree != null)
            {
                foreach (var organizationInfo in tree)
                {
                    //在这构成完整的Path Like Orgnization_1/Orgnization_1_1
                    var organizationPath = organizationInfo.Name;
                    // Top-level calls use the default parentPath, so their path is just the name,
                    // with no leading separator.
                    if (!string.IsNullOrEmpty(parentPath))
                    {
                        organizationPath = parentPath + pathSeparator + organizationPath;
                    }

                    // Each record keeps its converted subtree and a copy of its members with
                    // leader flag, role and user name.
                    result.Add(new OrganizationInfo
                    {
                        OrganizationLevelName = organizationInfo.OrganizationLevelName,
                        OrganizationName = organizationInfo.Name,
                        OrganizationPath = organizationPath,
                        ParentOrganizationPath = parentPath,
                        SubOrganizations = ConvertToOrganizationInfoList(organizationInfo.SubOrganizations, organizationPath),
                        Members = organizationInfo.OrganizationMembers.Select(i => new OrganizationMemberInfo(){IsLeader = i.IsLeader,OrganizationRole = i.OrganizationRole,UserName = i.UserName}).ToList()
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Combines a text condition on the path column with one on the user name column. No
        /// RelationType is set here, so the class's default applies.
        /// </summary>
        private object GetOrganizationMemberSqlCondition(string orgPath, string userName)
        {
            return new RelationSqlCondition
            {
                Condition1 = new TextCESqlCondition(new BindingInfo(OrganizationMemberTableName, MemberOrganizationPathColumn), orgPath),
                Condition2 = new TextCESqlCondition(new BindingInfo(OrganizationMemberTableName, MemberUserNameColumn), userName),
            };
        }

        /// <summary>
        /// Reverses the key built as path + "|" + user name. For example, "Sales/East|alice" splits
        /// into "Sales/East" and "alice".
        /// </summary>
        private object GetOrganizationMemberSqlCondition(string item)
        {
            var pathNameArray = item.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
              var orgPath = pathNameArray[0];
            var userName = pathNameArray[1];
            return this.GetOrganizationMemberSqlCondition(orgPath, userName);
        }

        /// <summary>
        /// Row dictionaries are keyed by BindingInfo, so each row is first re-keyed by column name
        /// before the configured columns are looked up.
        /// </summary>
        private Dictionary<string, OrganizationInfo> GetCacheOrgTableDic(List<Dictionary<object, object>> orgTable)
        {
            var result = new Dictionary<string, OrganizationInfo>();
            foreach (var row in orgTable)
            {
                var data = row.ToDictionary(i => (i.Key as BindingInfo).ColumnName, i => i.Value);
                var orgPath = data[OrganizationPathColumn] as string;
                if (!string.IsNullOrEmpty(orgPath))
                {
                    // Assigning by indexer means a repeated path overwrites the earlier row
                    // instead of throwing.
                    result[orgPath] = new OrganizationInfo()
                    {
                        OrganizationPath = data[OrganizationPathColumn] as string,
                        ParentOrganizationPath = data[ParentOrganizationPathColumn] as string,
                        OrganizationLevelName = data[OrganizationLevelNameColumn] as string,
                        OrganizationName = data[OrganizationNameColumn] as string
                    };
                }
            }

            return result;
        }

        private Dictionary<string, MemberInfo> GetCacheOrgMemberTableDic(List<Dictionary<object, object>> orgMemberTable)
        {
            var result = new Dictionary<string, MemberInfo>();
            foreach (var row in orgMemberTable)
            {
                var data = row.ToDictionary(i => (i.Key as BindingInfo).ColumnName, i => i.Value);
                var orgPath = data[MemberOrganizationPathColumn] as string;
                var userName = data[MemberUserNameColumn] as string;
                // Both path and user name must be non-null. Unlike the organization table, empty
                // strings are kept here.
                if (orgPath != null && userName != null)
                {
                    // The key matches the one built in GetServerOrgMemberDic, so database and
                    // server memberships line up by path and user.
                    result[orgPath + "|" + userName] = new MemberInfo()
                    {
                        UserName = data[MemberUserNameColumn] as string,
                        OrgPath = data[MemberOrganizationPathColumn] as string,
                        IsLeader = UserManagerHelper.ToBool(data[MemberIsLeaderColumn]),
                        Role = data[MemberOrganizationRoleColumn] as string,
                    };
                }
            }

            return result;
        }

        /// <summary>
        /// Walks the flattened dictionary, so memberships at every nesting level are included.
        /// OrgPath comes from the key, which is the organization's full path.
        /// </summary>
        private Dictionary<string, MemberInfo> GetServerOrgMemberDic(Dictionary<string, OrganizationInfo> orgInfos)
        {
            var result = new Dictionary<string, MemberInfo>();
            foreach (var org in orgInfos)
            {
                foreach (var member in org.Value.Members)
                {
                    result[org.Key + "|" + member.UserName] = new MemberInfo()
                    {
                        IsLeader = member.IsLeader,
                        OrgPath = org.Key,
                        Role = member.OrganizationRole,
                        UserName = member.UserName
                    };
                }
            }

            return result;
        }

        /// <summary>
        /// One membership, used on both the database and server side so that the diff can compare
        /// leader flag and role field by field.
        /// </summary>
        private class MemberInfo
        {
            public string OrgPath { get; set; }

            public string UserName { get; set; }

            public string Role { get; set; }
            public bool IsLeader { get; set; }
        }

        /// <summary>
        /// These are the only columns requested from GetTableDataAsync. The returned rows are keyed
        /// by these BindingInfo objects, and the cache builders map them back to column names.
        /// </summary>
        private IEnumerable<object> GetBindingInfoOfOrgTable()
        {
            yield return new BindingInfo(OrganizationTableName, OrganizationPathColumn);
            yield return new BindingInfo(OrganizationTableName, ParentOrganizationPathColumn);
            yield return new BindingInfo(OrganizationTableName, OrganizationNameColumn);
            yield return new BindingInfo(OrganizationTableName, OrganizationLevelNameColumn);
        }

        private IEnumerable<object> GetBindingInfoOfOrgMemberTable()
        {
            yield return new BindingInfo(OrganizationMemberTableName, MemberUserNameColumn);
            yield return new BindingInfo(OrganizationMemberTableName, MemberOrganizationRoleColumn);
            yield return new BindingInfo(OrganizationMemberTableName, MemberOrganizationPathColumn);
            yield return new BindingInfo(OrganizationMemberTableName, MemberIsLeaderColumn);
        }

        /// <summary>
        /// Pre-order recursive flattening keyed by full path; a repeated path overwrites the
        /// earlier entry. Each record still keeps its SubOrganizations list.
        /// </summary>
        private void BuildOrgInfoDic(List<OrganizationInfo> organizationInfos, Dictionary<string, OrganizationInfo> organizationInfosDic)
        {
            foreach (var organization in organizationInfos)
            {
                organizationInfosDic[organization.OrganizationPath] = organization;

                if (organization.SubOrganizations != null)
                {
                    BuildOrgInfoDic(organization.SubOrganizations, organizationInfosDic);
                }
            }
        }

        /// <summary>
        /// Three-way diff. For example, a database with {A|u leader, B|v} and a server with {A|u
        /// non-leader, C|w} give delete B|v, update A|u and new C|w.
        /// </summary>
        private UpdateMembersInfo GetMemberUpdateInfo(
            Dictionary<string, MemberInfo> dbInfos,
            Dictionary<string, MemberInfo> serverInfos)
        {
            var result = new UpdateMembersInfo();
            foreach (var kv in dbInfos) //删除
            {
                if (!serverInfos.ContainsKey(kv.Key))
                {
                    result.DeleteItems.Add(kv.Key);
                }
                else
                {
                    var serverInfo = serverInfos[kv.Key];
                    // Role uses string inequality, so null and an empty role count as different
                    // and produce an update.
                    if (serverInfo.IsLeader != kv.Value.IsLeader ||
                        serverInfo.Role != kv.Value.Role)
                    {
                        result.UpdateItems.Add(serverInfo);
                    }
                }
            }

            foreach (var kv in serverInfos)//新增
            {
                if (!dbInfos.ContainsKey(kv.Key))
                {
                    result.NewItems.Add(kv.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Same diff for organizations, keyed by full path. Renaming an organization changes its
        /// path, so it shows up as one delete plus one new entry, not as an update.
        /// </summary>
        private UpdateOrgsInfo GetOrgUpdateInfo(
            Dictionary<string, OrganizationInfo> dbInfos,
            Dictionary<string, OrganizationInfo> serverInfos)
        {
            var result = new UpdateOrgsInfo();
            foreach (var kv in dbInfos) //删除
            {
                if (!serverInfos.ContainsKey(kv.Key))
                {
                    result.DeleteItems.Add(kv.Key);
                }
                else
                {
                    var serverInfo = serverInfos[kv.Key];
                    if (serverInfo.OrganizationLevelName != kv.Value.OrganizationLevelName ||
                        serverInfo.OrganizationName != kv.Value.OrganizationName ||
                        serverInfo.ParentOrganizationPath != kv.Value.ParentOrganizationPath)
                    {
                        result.UpdateItems.Add(serverInfo);
                    }
                }
            }

            foreach (var kv in serverInfos)//新增
            {
                if (!dbInfos.ContainsKey(kv.Key))
                {
                    result.NewItems.Add(kv.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Diff result for memberships. DeleteItems holds keys only, while the other lists hold
        /// full records. HasEmptyRow is set by ExecuteAsync, not by the diff.
        /// </summary>
        private class UpdateMembersInfo
        {
            public bool HasEmptyRow { get; set; }
            public List<string> DeleteItems { get; set; } = new List<string>();
            public List<MemberInfo> UpdateItems { get; set; } = new List<MemberInfo>();
            public List<MemberInfo> NewItems { get; set; } = new List<MemberInfo>();
        }

        /// <summary>
        /// Diff result for organizations, with the same layout: path keys to delete, full records
        /// to update or insert, and the cleanup flag set by ExecuteAsync.
        /// </summary>
        private class UpdateOrgsInfo
        {
            public bool HasEmptyRow { get; set; }
            public List<string> DeleteItems { get; set; } = new List<string>();
            public List<OrganizationInfo> UpdateItems { get; set; } = new List<OrganizationInfo>();
            public List<OrganizationInfo> NewItems { get; set; } = new List<OrganizationInfo>();
        }
    }
}
