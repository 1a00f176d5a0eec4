using Telneria.ViewModels.EquipmentPageVM.Haccp;
using System;

namespace Telneria.Pages.Equipment.Settings.Haccp
{
    /// <summary>
    /// 履歴警告ページのリストから追加編集等を完了した際の受け渡し用イベント
    /// </summary>
    public class HaccpRecapEventArgs : EventArgs
    {
        /// <summary>
        /// 対象のHACCP情報
        /// </summary>
        public HaccpRecapInfo Info { get; set; }

        /// <summary>
        /// 追加か編集か削除か
        /// </summary>
        public Actions Action { get; set; }

        /// <summary>
        /// 追加、編集、削除の列挙型
        /// </summary>
        public enum Actions
        {
            /// <summary>
            /// 追加
            /// </summary>
            CONFIGURE = 0x00,

            /// <summary>
            /// 編集
            /// </summary>
            EDIT= 0x01,

            /// <summary>
            /// 削除
            /// </summary>
            DELETE = 0x02
        }
    }
}
