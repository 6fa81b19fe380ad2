/*
 * A store heading that marks itself as a heading in Init and shows its content name as the heading
 * text.
 */
using JalraTra.Core.Common;
using TMPro;
using UnityEngine;

public class StoreHeadingView : StoreContentView
{
    [Header("Store Heading View")]
    [SerializeField] private TextMeshProUGUI _HeadingText;

    public override void Init(StoreScreenPopup screen)
    {
        base.Init(screen);
        ContentType = StoreContentType.Heading;

        NeedsRefresh = true;
    }

    public override void RefreshView()
    {

        // Child content is refreshed before the heading's own text is set.
        base.RefreshView();

        // Refresh heading text if needed
        if (NeedsRefresh == true)
        {
            _HeadingText.SetText(ContentName);
        }
    }
}
