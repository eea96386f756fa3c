using System.Collections.Specialized;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    /// <summary>
    /// 变化事件参数
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ObservableCollectionExChangedEventArgs<T> : NotifyCollectionChangedEventArgs
    {
        /// <summary>
        /// 嫌弃属性的类型
        /// </summary>
        public T Item;
        /// <summary>
        /// 哪个属性修改了
        /// </summary>
        public string PropertyName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableCollectionExChangedEventArgs{T}"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public ObservableCollectionExChangedEventArgs(NotifyCollectionChangedAction action) : base(action)
        {
        }
    }

}
