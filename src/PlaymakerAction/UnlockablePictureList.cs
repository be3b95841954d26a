/*
 * Rebuilds a UI list of pictures on entering the state. It destroys the container's current
 * children, then adds one item per prefab in the GameObjectPool. Each item shows the prefab's own
 * picture when its name is unlocked and the locked placeholder otherwise, so every slot keeps its
 * place in pool order.
 */
using HutongGames.PlayMaker;
using SOLRETOR.UI;
using UnityEngine;
using UnityEngine.UI;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory ("SOLRETOR")]
[Tooltip ("...")]
public class UnlockablePictureList : FsmStateAction
{
    [RequiredField]
    [CheckForComponent (typeof (GameObjectPool))]
    public FsmGameObject unlockablePicturesPrefab;

    [RequiredField]
    public FsmGameObject uiListItemProto;

    [RequiredField]
    public FsmGameObject uiListContainer;

    [RequiredField]
    [ObjectType (typeof (UnlockablePicture))]
    public FsmObject lockedUnlockablePicture;

    public override void OnEnter ()
    {
        // Object.Destroy takes effect at the end of the frame, so the old items are still in the
        // container while the new ones are added after them.
        ClearPictures();

        var goPool=unlockablePicturesPrefab.Value.GetComponent<GameObjectPool>();
        if (goPool==null) {
            return;
        }
        foreach (GameObject prefab in goPool) {
            if (UnlockPicture.IsUnlocked (prefab.name)) {
                AddPicture (prefab.GetComponent<UnlockablePicture>());
            } else {
                AddPicture (lockedUnlockablePicture.Value as UnlockablePicture);
            }
        }
    }

    public override void OnExit ()
    {
    }

    private void ClearPictures()
    {
        foreach (Transform c in uiListContainer.Value.transform) {
            Object.Destroy (c.gameObject);
        }
    }

    private void AddPicture(UnlockablePicture pic)
    {
        var go=Object.Instantiate (uiListItemProto.Value, uiListContainer.Value.transform);
        go.SetActive (true);
        go.transform.Find ("Image").GetComponent<Image>().sprite=pic.picture;
    }
}
}
