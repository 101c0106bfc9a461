/*
 * Moves a finished load's result out of its request and marks the handler finished, for resource
 * and asset bundle loads alike.
 */
using System.Linq;

namespace GameManager {

	public partial class ResourceAsyncHandler<T> {

		/// <summary>
		/// 読み込みが終わったアセットを取り出して、以後は終了済みとして扱う
		/// </summary>
		private void SetResultAssetOnFinish() {
			if(null != this.Requester) {
				this.AssetObject = this.Requester.asset as T;
				// Clearing Requester makes later calls keep the stored result and only set
				// IsFinish again.
				this.Requester = null;
			}
			this.IsFinish = true;
		}
	}

	public partial class AssetBundleAsyncHandler<T> {

		private void SetResultAssetOnFinish() {
			if(null != this.Requester) {
				if(this.IsLoadAll) {
					// In load-all mode, OfType drops any loaded asset that is not a T.
					this.AssetObjects = this.Requester.allAssets.OfType<T>().ToArray();
				} else {
					this.AssetObject = this.Requester.asset as T;
				}
				this.Requester = null;
			}
			this.IsFinish = true;
		}
	}
}
