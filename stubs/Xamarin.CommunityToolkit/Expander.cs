// Stand-in for Xamarin.CommunityToolkit (not served here): an expander that always shows its
// header and shows its content (Content, or a view made from ContentTemplate) while IsExpanded.
// A tap on the header toggles IsExpanded.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Expander : ContentView
    {
        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Expander)b).ShowContent());

        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
                propertyChanged: (b, o, n) => ((Expander)b).SetHeader((View)o, (View)n));

        public static new readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
                propertyChanged: (b, o, n) => ((Expander)b).SetContent());

        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(Expander),
                propertyChanged: (b, o, n) => ((Expander)b).SetContent());

        // The header and the shown content, one above the other, as this view's own content.
        readonly StackLayout layout = new StackLayout { Spacing = 0 };
        readonly TapGestureRecognizer headerTap = new TapGestureRecognizer();
        View shownContent;

        public Expander()
        {
            // A tap here only flips IsExpanded. The toolkit's Expander also raises its Tapped
            // event and runs its Command, and this stub has neither.
            headerTap.Tapped += (sender, e) => IsExpanded = !IsExpanded;
            base.Content = layout;
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public new View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public override string ToString()
        {
            return IsExpanded ? "Expander (expanded)" : "Expander (collapsed)";
        }

        void SetHeader(View oldHeader, View newHeader)
        {
            if (oldHeader != null)
            {
                oldHeader.GestureRecognizers.Remove(headerTap);
                layout.Children.Remove(oldHeader);
            }
            if (newHeader != null)
            {
                newHeader.GestureRecognizers.Add(headerTap);
                layout.Children.Insert(0, newHeader);
            }
        }

        void SetContent()
        {
            if (shownContent != null)
            {
                layout.Children.Remove(shownContent);
                shownContent = null;
            }
            ShowContent();
        }

        /// <summary>
        /// Puts the content under the header while expanded and takes it away while collapsed; a
        /// template is made into a view on each expand.
        /// </summary>
        void ShowContent()
        {
            // The content is added or removed at once. The toolkit's Expander animates the change
            // over its expand and collapse animation lengths.
            if (IsExpanded && shownContent == null)
            {
                shownContent = Content ?? MakeContent();
                if (shownContent != null)
                {
                    layout.Children.Add(shownContent);
                }
            }
            else if (!IsExpanded && shownContent != null)
            {
                layout.Children.Remove(shownContent);
                shownContent = null;
            }
        }

        View MakeContent()
        {
            var made = ContentTemplate?.CreateContent();
            return made is ViewCell cell ? cell.View : made as View;
        }
    }
}
