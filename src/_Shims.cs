// Stand-ins for the game scene's panels that the lead is writing (each a PopPanel), so that GameSceneUIScript
// compiles meanwhile. Deleted when main has them.
using System.Collections.Generic;
using UnityEngine;

public class OutMoveScript : PopPanel {
    public static void CreateAndShow(Transform parent, List<TargetInfo> targetInfoList, bool bMiceRunAway) { }
}

public class LevelCompleteScript : PopPanel {
    public static void CreateAndShow(Transform parent, int starCount, int score) { }
}

public class QuitPanelScript : PopPanel {
    public static void CreateAndShow(Transform parent, bool bNoOperateFlag) { }
}

public class PurchaseItemScript : PopPanel {
    public static void CreateAndShow(Transform parent, string gameItemKey) { }
}
