using System;
using System.Collections;
using System.Collections.Generic;
using GameManager;
using ResponceData.RaidBattles;
using UnityEngine;
using Utils;

namespace ObjectController
{
    /// <summary>
    /// Holds one icon per joined friend under ContentRectTransform. Friends are matched by display
    /// name.
    /// </summary>
    public class JoinedFriendController : MonoBehaviour
    {
        [SerializeField]
        private RectTransform ContentRectTransform;

        public bool IsTextureDLFinish
        {
            get
            {
                return _isTextureDLFinish;
            }
        }

        private List<JoinedFriendObjController> JoinedFriendObjCtrlList;
        private bool _isTextureDLFinish;

        /// <summary>
        /// Coroutine: downloads each friend's avatar one at a time, with a 0.25 s pause between
        /// friends. An icon is created only when its download succeeds. A failed download is logged
        /// and that friend is skipped, so the next update finds no match by name and tries again.
        /// IsTextureDLFinish is false while it runs.
        /// </summary>
        public IEnumerator CreateFriendIcons(List<JoinedFriends> joinedFriendList)
        {
            _isTextureDLFinish = false;
            var resourceMgr = ResourceManager.Instance;
            {
                var cacheUrl = Define.Path.Resources.RaidBattlePrefabs + "/FriendIcon";
                var cachedRect = resourceMgr.LoadAsset<RectTransform>(cacheUrl);
                foreach (var friend in joinedFriendList)
                {
                    yield return APIManager.Instance.CommonAPI.DownloadTexture(friend.thumb_avatar_path, (www) =>
                    {
                        // An exception while building one icon is logged so that the rest of the
                        // list still loads.
                        try
                        {
                            var sprite = SpriteTool.CreateSprite(www.texture);
                            var rect = Instantiate(cachedRect);
                            rect.SetParent(ContentRectTransform, false);
                            var ctrl = rect.GetComponent<JoinedFriendObjController>();
                            ctrl.Init(sprite, friend.name, friend.added_damage);
                            JoinedFriendObjCtrlList.Add(ctrl);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("CreateFriendIcons failure: " + e.Message);
                        }
                    }, () =>
                    {
                        Debug.Log("friend texture download failure: " + friend.thumb_avatar_path);
                    });
                    yield return new WaitForSeconds(0.25f);
                }
            }
            _isTextureDLFinish = true;
        }

        /// <summary>
        /// Refreshes the damage on icons that already exist and starts icon creation for friends
        /// not shown yet. Names are compared as a linear scan, which is O(friends × icons).
        /// </summary>
        public void UpdateAddedDamagesAndCreateNewFriendIcons(List<JoinedFriends> joinedFriendList)
        {
            // While the flag is false, updates are dropped rather than queued.
            if (!_isTextureDLFinish)
            {
                return;
            }
            try
            {
                var diffFriends = new List<JoinedFriends>();
                foreach (var friend in joinedFriendList)
                {
                    var hit = false;
                    foreach (var ctrl in JoinedFriendObjCtrlList)
                    {
                        Debug.Log("in update loop");
                        if (friend.name == ctrl.FriendName)
                        {
                            ctrl.SetAddedDamageText(friend.added_damage);
                            hit = true;
                            break;
                        }
                    }
                    if(!hit) {
                        diffFriends.Add(friend);
                    }
                }
                // A new coroutine starts only when some friend is unmatched. Until it finishes,
                // the flag above drops further updates, so no friend gets a second icon.
                if(diffFriends.Count > 0) {
                    StartCoroutine(CreateFriendIcons(diffFriends));
                }
            }
            catch (Exception e)
            {
                Debug.LogError("joinedFriendList error: " + e.Message);
            }
        }

        /// <summary>
        /// The list must exist before CreateFriendIcons runs, because its callbacks add to it.
        /// </summary>
        private void Awake()
        {
            JoinedFriendObjCtrlList = new List<JoinedFriendObjController>();
            _isTextureDLFinish = true;
        }

        // Use this for initialization
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }
    }
}
