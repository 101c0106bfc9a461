/*
 * Holds one component of each API class on a GameObject that survives scene loads, so coroutines
 * started by those APIs are not cut off by a scene change. Instance creates the owner object and
 * adds an APIManager; AddComponent runs Awake at once, and Awake re-enters Instance. At that point
 * SingletonInstance is still null but the owner is already set, so GetComponent returns the very
 * component being woken, the duplicate check passes, and Awake adds the API components.
 */
using UnityEngine;
using API;

namespace GameManager
{
    /// <summary>
    /// API群を保持するシングルトン
    /// APIはコルーチンで通信するので、シーンを跨いで生き続けるオブジェクトに持たせる
    /// </summary>
    public class APIManager : MonoBehaviour
    {
        #region SINGLETON

        private static GameObject SingletonInstanceOwner;
        private static APIManager SingletonInstance;

        public static APIManager Instance
        {
            get
            {
                if (SingletonInstance == null)
                {
                    if (SingletonInstanceOwner == null)
                    {
                        SingletonInstanceOwner = new GameObject("APIManagerOwner");
                        SingletonInstanceOwner.AddComponent<APIManager>();
                    }
                    SingletonInstance = SingletonInstanceOwner.GetComponent<APIManager>();
                }
                return SingletonInstance;
            }
        }

        #endregion

        public ApplicationControllAPI ApplicationControllAPI { get; private set; }
        public BattleAPI BattleAPI { get; private set; }
        public ChargePointAPI ChargePointAPI { get; private set; }
        public CommonAPI CommonAPI { get; private set; }
        public RaidBattleAPI RaidBattleAPI { get; private set; }
        public TeamBattleAPI TeamBattleAPI { get; private set; }

        private void Awake()
        {
            // 重複していたら自分を消去
            if (this != Instance)
            {
                // Only the duplicate component is destroyed, not the GameObject it was put on.
                Destroy(this);
                return;
            }

            // シーン切り替えでも残す
            DontDestroyOnLoad(this.gameObject);

            // The APIs are added only by the instance that passed the check, so exactly one set
            // exists; the properties stay null until this Awake has run.
            ApplicationControllAPI = gameObject.AddComponent<ApplicationControllAPI>();
            BattleAPI = gameObject.AddComponent<BattleAPI>();
            ChargePointAPI = gameObject.AddComponent<ChargePointAPI>();
            CommonAPI = gameObject.AddComponent<CommonAPI>();
            RaidBattleAPI = gameObject.AddComponent<RaidBattleAPI>();
            TeamBattleAPI = gameObject.AddComponent<TeamBattleAPI>();
        }
    }
}
