using System.Data.Common;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Briraria.Delo.Platform.Storage.Services
{
    /// <summary>
    /// What the dossier logics ask of the data: the numbering of dossiers by the numbering node of
    /// their owner department, and a single value read by a statement of their own.
    /// </summary>
    /// <remarks>
    /// Dossier numbers are counted per numbering node (the owner department or its nearest parent
    /// marked with NumcreationFlag, else the top of its chain) and year. The rows of DosNumcreation
    /// of a node and year hold numbers taken outside the count: a number set by the administrator
    /// or reserved by a session (UserId the session), and a number given back when a dossier was
    /// deleted (UserId <see cref="ReturnedDosNumMark"/>).
    /// </remarks>
    public partial class DataContextHelperService
    {
        /// <summary>
        /// The UserId of a DosNumcreation row that holds a number given back for use again.
        /// </summary>
        public const string ReturnedDosNumMark = "R";

        /// <summary>
        /// The department that numbers the dossiers of the given one: the department itself or its
        /// nearest parent with NumcreationFlag 1; when none is marked, the top of its chain.
        /// </summary>
        public async Task<IDepartment> GetDepartmentWithNumcreationFlagAsync(IDepartment department, CancellationToken cancellationToken = default)
        {
            var current = department;
            while (current.NumcreationFlag != 1 && current.IsnHighNode != null)
            {
                var parent = await GetDepartmentAsync(current.IsnHighNode, cancellationToken);
                if (parent == null)
                    break;
                current = parent.Dep;
            }
            return current;
        }

        /// <summary>
        /// The next dossier number of the numbering node for the year. A number given back earlier
        /// is used first (the smallest one, and its row is removed); otherwise the number follows
        /// the greatest one that a dossier of the node holds for the year (stored, or added in this
        /// operation) or that a DosNumcreation row of the node and year holds. The node's numbering
        /// is locked for the rest of the transaction.
        /// </summary>
        public async Task<long> GetDosNum2Async(long isnNode, int year, CancellationToken cancellationToken = default)
        {
            var baseId = isnNode.ToString();
            await DbLock.GetAsync(DataContext.Database, $"dos_numcreation:{baseId}:{year}", cancellationToken);

            var numbers = DataContext.DosNumcreations.Where(p => p.BaseId == baseId && p.YearNumber == year);
            var returned = await numbers.Where(p => p.UserId == ReturnedDosNumMark)
                .OrderBy(p => p.CurrentNumber).Select(p => p.CurrentNumber).FirstOrDefaultAsync(cancellationToken);
            if (returned != null)
            {
                await numbers.Where(p => p.UserId == ReturnedDosNumMark && p.CurrentNumber == returned).ExecuteDeleteAsync(cancellationToken);
                return returned.Value;
            }

            var owners = await GetDosNumOwnersAsync(isnNode, cancellationToken);
            var maxDossier = await DataContext.Dossiers
                .Where(p => owners.Contains(p.DueOwner) && p.DossierDate.Year == year)
                .MaxAsync(p => p.OrderNum, cancellationToken) ?? 0;
            var maxTaken = await numbers.MaxAsync(p => p.CurrentNumber, cancellationToken) ?? 0;
            var maxAdded = DataContext.ChangeTracker.Entries<IDossier>().Where(p => p.State == EntityState.Added)
                .Where(p => owners.Contains(p.Entity.DueOwner) && p.Entity.DossierDate.Year == year).Max(p => p.Entity.OrderNum) ?? 0;
            return Math.Max(Math.Max(maxDossier, maxTaken), maxAdded) + 1;
        }

        /// <summary>
        /// Gives a dossier number back: it is recorded for the numbering node of the department
        /// and the year with the mark as UserId ("R": to be used again).
        /// </summary>
        public async Task ReturnDosNumAsync(string due, int year, long number, string mark, CancellationToken cancellationToken = default)
        {
            var department = await GetDepartmentAsync(due, cancellationToken);
            if (department == null)
                return;
            var node = await GetDepartmentWithNumcreationFlagAsync(department.Dep, cancellationToken);
            var baseId = node.IsnNode.ToString();
            long yearNumber = year;
            await DataContext.Database.ExecuteSqlAsync(
                $"insert into dos_numcreation (base_id, year_number, current_number, user_id) values ({baseId}, {yearNumber}, {number}, {mark}) on conflict (base_id, year_number, current_number) do update set user_id = excluded.user_id",
                cancellationToken);
        }

        /// <summary>
        /// The codes of the departments whose dossiers the node numbers: the node and the
        /// departments under it, except those under another numbering node.
        /// </summary>
        private async Task<List<string>> GetDosNumOwnersAsync(long isnNode, CancellationToken cancellationToken)
        {
            var node = (await GetDepartmentAsync(isnNode, cancellationToken))?.Dep;
            if (node == null)
                return [];
            var departments = await DataContext.Departments
                .Where(p => p.Due.StartsWith(node.Due))
                .Select(p => new { p.Due, p.NumcreationFlag })
                .ToListAsync(cancellationToken);
            var otherNodes = departments.Where(p => p.NumcreationFlag == 1 && p.Due != node.Due).Select(p => p.Due).ToList();
            return departments.Where(p => !otherNodes.Any(n => p.Due.StartsWith(n))).Select(p => p.Due).ToList();
        }

        /// <summary>
        /// The first column of the first row of the statement, or null when it gives no row; the
        /// values of the statement are passed as parameters. It runs in the current transaction.
        /// </summary>
        public async Task<object> ExecuteScalarAsync(FormattableString sql, CancellationToken cancellationToken = default)
        {
            var connection = DataContext.Database.GetDbConnection();
            await DataContext.Database.OpenConnectionAsync(cancellationToken);
            try
            {
                await using DbCommand command = connection.CreateCommand();
                command.Transaction = DataContext.Database.CurrentTransaction?.GetDbTransaction();
                var names = new object[sql.ArgumentCount];
                for (var i = 0; i < sql.ArgumentCount; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = $"p{i}";
                    parameter.Value = sql.GetArgument(i) ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                    names[i] = $"@p{i}";
                }
                command.CommandText = string.Format(sql.Format, names);
                return await command.ExecuteScalarAsync(cancellationToken);
            }
            finally
            {
                await DataContext.Database.CloseConnectionAsync();
            }
        }
    }
}
