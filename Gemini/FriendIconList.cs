using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini {
    /// <summary>
    /// Keeps a local copy of the added entities alongside _listBody, because sorting is done on
    /// this list and then pushed to _listBody by key; both must hold the same friends.
    /// </summary>
    public class FriendIconList : ListBase {
        public override string DefaultEmptyText {
            get {
                return "フレンドがいません";
            }
        }

        private List<FriendEntity>
            _friendList = new List<FriendEntity>();

        [SerializeField]
        FriendIcon friendIcon;

        /// <summary>
        /// The icon is keyed by FriendId as a string, so FindIcon and Remove must use the same
        /// ToString form of the id.
        /// </summary>
        public FriendIcon AddIcon(FriendEntity friendEntity, FriendTabType tabType, IDeployerComponent deployer) {
            var icon = Instantiate(friendIcon);
            icon.Refresh(friendEntity,tabType,deployer);
            _friendList.RemoveAll(friend => friend.FriendId == friendEntity.FriendId);
            _friendList.Add(friendEntity);
            _listBody.Add(friendEntity.FriendId.ToString(), icon);
            return icon;
        }

        /// <summary>
        /// Returns null when no icon has that id, so callers have to check the result.
        /// </summary>
        public FriendIcon FindIcon(long friendId) {
            var icon = _listBody.Find(friendId.ToString());
            if (null != icon) {
                return (FriendIcon)icon;
            }
            return null;
        }

        public void ApplyFilter(IEnumerable<PlayerDataFilterType> filterTypes) {
        }

        /// <summary>
        /// An unknown sort type leaves _friendList unchanged, but the keys are still reapplied and
        /// icons still told the sort type.
        /// </summary>
        public void ApplySort(PlayerDataSortType sortType) {
            _friendList.RemoveAll(friend => FindIcon(friend.FriendId) == null);
            switch (sortType) {
                case PlayerDataSortType.LastLoginDesc: {
                        _friendList = _friendList.OrderByDescending(friend => friend.LoginTime).ToList();
                        break;
                    }
                case PlayerDataSortType.LastLoginAsc: {
                        _friendList = _friendList.OrderBy(friend => friend.LoginTime).ToList();
                        break;
                    }
                case PlayerDataSortType.LevelDesc: {
                        _friendList = _friendList.OrderByDescending(friend => friend.Level).ToList();
                        break;
                    }
                case PlayerDataSortType.LevelAsc: {
                        _friendList = _friendList.OrderBy(friend => friend.Level).ToList();
                        break;
                    }
                case PlayerDataSortType.TotalPowerAsc: {
                        _friendList = _friendList.OrderBy(friend => friend.TotalPow).ToList();
                        break;
                    }
                case PlayerDataSortType.TotalPowerDesc: {
                        _friendList = _friendList.OrderByDescending(friend => friend.TotalPow).ToList();
                        break;
                    }
            }

            // _listBody is reordered by key rather than rebuilt, so existing icons and their
            // callbacks survive a sort.
            var keys = _friendList.Select(friend => friend.FriendId.ToString()).ToList();
            _listBody.SortByNewKeys(keys);
            ShowBySortType(sortType);
        }
        /// <summary>
        /// Each icon gets the sort type so it can show the matching value, such as level or power.
        /// </summary>
        public void ShowBySortType(PlayerDataSortType sortType) {
            var friendIds = _friendList.Select(friend => friend.FriendId);
            foreach (var friendId in friendIds) {
                FindIcon(friendId)?.ShowBySortType(sortType);
            }
        }
    }
}
