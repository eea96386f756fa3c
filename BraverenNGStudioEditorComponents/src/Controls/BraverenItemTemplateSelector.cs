/*
 * Picks a DataTemplate for each item by its position in the enclosing ListBox: the first item, the
 * last item and the items between them get templates looked up by resource key. When there is no
 * ListBox, or no template is found, the base selector decides.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    public class BraverenItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            var listbox = VisualTree.FindAssignableParent<ListBox>(container);
            if (listbox != null)
            {
                DataTemplate dataTemplate = null;
                // Example with three items: index 0 gets the first template, 1 the general one and
                // 2 the last one. A single item matches the first branch, so it never gets the
                // last template. IndexOf gives -1 for an item not in the list, which matches no
                // branch and falls back.
                int itemIndex = listbox.Items.IndexOf(item);
                if (itemIndex == 0)
                {
                    // FindResource throws on a missing key, so the null check below only covers a
                    // resource that is not a DataTemplate.
                    dataTemplate = element.FindResource("FistListBoxItem") as DataTemplate;
                }
                else if (itemIndex > 0 && itemIndex < listbox.Items.Count - 1)
                {
                    dataTemplate = element.FindResource("GeneralListBoxItem") as DataTemplate;
                }
                else if (itemIndex == listbox.Items.Count - 1)
                {
                    dataTemplate = element.FindResource("LastListBoxItem") as DataTemplate;
                }
                if (dataTemplate != null)
                    return dataTemplate;
            }
            return base.SelectTemplate(item, container);
        }
    }
}
