/*
 * A ComboBox that resizes its drop-down popup to its own width when it enters the visual tree and
 * each time the drop-down opens. The resize happens only when the box sits inside a Viewbox. The
 * popup is found by the template part name PART_Popup once the template has been applied.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

namespace DorbeTix.ViewModels.Controls;

        /// <summary>
        /// 可伸缩ComboBox
        /// </summary>
        public class ScalableComboBox : ComboBox
        {
            protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
            {
                base.OnApplyTemplate(e);

                var popup = e.NameScope.Find<Popup>("PART_Popup");
                if (popup != null)
                {
                    // 监听控件加载到视觉树事件
                    this.AttachedToVisualTree += (s, a) =>
                    {
                        UpdatePopupScaling(popup);
                    };

                    // 监听下拉展开事件
                    this.DropDownOpened += (s, a) =>
                    {
                        UpdatePopupScaling(popup);
                    };
                }
            }

            private void UpdatePopupScaling(Popup popup)
            {
                // 查找父级Viewbox
                var scalableParent = this.FindAncestorOfType<Viewbox>();

                if (scalableParent != null)
                {
                    try
                    {
                        // 同步尺寸
                        popup.Width = this.Bounds.Width;
                        // 同步popup内的尺寸
                        var child = popup.Child as Avalonia.Controls.Border;
                        // If the popup's content is a Border, it gets the same width so the list
                        // fills the popup.
                        if (child != null)
                        {
                            child.Width = this.Bounds.Width;
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
        }
