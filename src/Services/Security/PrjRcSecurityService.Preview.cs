using Briraria.Delo.Platform.Storage.Helpers;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Delo.Platform.Storage.Services.Security
{
    public partial class PrjRcSecurityService
    {
        /// <summary>
        /// Changing the contents of a project's file in a way of the module's own (filling the
        /// main document from the passport, as the clean copy does): the rule of editing the file's
        /// contents, answered with the refusal to throw. A file locked by another user is refused
        /// with FILE_1 naming that user and the file; any other refusal is TASK_0, as the clean
        /// copy refuses a file the user may not read.
        /// </summary>
        public async Task<(bool Result, BusinessLogicException Exception)> CanEditFileContentSpecialAsync(IRefFile refFile, CancellationToken cancellationToken = default)
        {
            if (await CanEditFileContentInnerAsync(refFile, cancellationToken))
            {
                return (true, null);
            }

            if (IsLockedByOther(refFile))
            {
                var lockUser = await _dataContextHelper.GetEntityByPrimaryKeyAsync<IUserCl>(refFile.IsnUserLock, cancellationToken);
                return (false, ErrorHelper.CommonBusinessError<BusinessLogicException>("FILE_1", lockUser?.SurnamePatron, refFile.Description));
            }

            return (false, ErrorHelper.MutationLogicBusinessError<BusinessLogicException>("TASK_0"));
        }
    }
}
