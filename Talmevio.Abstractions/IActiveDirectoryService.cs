/*
 * Contract for querying access groups: all of them or only a first page, by initial characters of
 * the name, or by a user's membership. It also fetches a user's profile picture as a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talmevio.Abstractions
{
    public interface IActiveDirectoryService
    {
        Task<IEnumerable<AccessGroup>> GetAccessGroupsAsync(bool fetchOnlyFirstPage = false);

        Task<IEnumerable<AccessGroup>> GetAccessGroupsByInitialCharactersOfNameAsync(string nameInput);

        Task<IEnumerable<AccessGroup>> GetAccessGroupsWhereUserIsMemberAsync(string userId);

        Task<string> GetUserProfilePicture(string userId, string tenantId);
    }
}
