/*
 * Holds the server's reply to using a consumable item and checks that the reply's auth hash
 * matches the hp, mp and act it carries.
 */
using UnityEngine;
using UnityEngine.Events;
using API;
using GameManager;
using SceneController;
using Define;
using ResponceData;

namespace Model
{
    public class UserConsumptionPossessionsUseModel : BaseDataModel
    {
        private ConsumpsionUseInfo _consumpsionUseInfo;

        public UserConsumptionPossessionsUseModel()
        {
        }

        public ConsumpsionUseInfo ConsumpsionUseInfo
        {
            get
            {
                return this._consumpsionUseInfo;
            }
            set
            {
                this._consumpsionUseInfo = value;
            }
        }

        /// <summary>
        /// The hash is rebuilt from hp, mp and act in that order, so a change in order or values
        /// gives a mismatch; ConsumpsionUseInfo must be set first, or this throws.
        /// </summary>
        public bool CompareAuthHashCode()
        {
            UserInfo user_info = this._consumpsionUseInfo.user_info;
            string text = BaseDataModel.CreateAuthHashCode(new string[]
            {
                user_info.hp.ToString(),
                user_info.mp.ToString(),
                user_info.act.ToString()
            });
            if (this._consumpsionUseInfo.auth_hash_code == text)
            {
                return true;
            }
            Debug.Log("auth_hash_code disagree");
            return false;
        }
    }
}
