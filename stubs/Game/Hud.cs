// Stand-in for the game's HUD, the part that shows the build piece in hand. Not the real game: Awake makes the
// texts and requirement rows, and SetupPieceInfo fills them, each requirement through InventoryGui.SetupRequirement
// as the game does ("have/need" in the row's res_amount).
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public TMP_Text m_buildSelection;
    public TMP_Text m_pieceDescription;
    public GameObject[] m_requirementItems = new GameObject[0];

    private void Awake()
    {
        instance = this;
        TMP_FontAsset font = GuiParts.Font("Valheim-AveriaSerifLibre");
        RectTransform root = GuiParts.Rect("BuildHud", transform, new Vector2(600f, 200f));
        m_buildSelection = GuiParts.Text("SelectedText", root, font, "");
        m_pieceDescription = GuiParts.Text("PieceDescription", root, font, "");
        m_requirementItems = Enumerable.Range(0, 5).Select(i => GuiParts.Requirement("res_" + i, root, font)).ToArray();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupPieceInfo(Piece piece)
    {
        Player player = Player.m_localPlayer;
        m_buildSelection.text = piece != null ? Localization.instance.Localize(piece.m_name) : "";
        m_pieceDescription.text = piece != null ? Localization.instance.Localize(piece.m_description) : "";
        int shown = 0;
        if (piece != null && player != null)
            foreach (Piece.Requirement req in piece.m_resources)
                if (shown < m_requirementItems.Length
                    && InventoryGui.SetupRequirement(m_requirementItems[shown].transform, req, player, false, 0))
                    shown++;
        for (int i = shown; i < m_requirementItems.Length; i++) m_requirementItems[i].SetActive(false);
    }
}
