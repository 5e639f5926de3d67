/*
 * Window that instantiates content as its child, at local origin and unit scale, moved to first
 * sibling so it draws behind the window's other children.
 */
using DRARITEC.UI;
using UnityEngine;

namespace DRARITEC.DormeNo.UI
{
    public class ComicsFader : Window
    {
        public void InstantiateContent(GameObject go)
        {
            var contentGo = Instantiate(go, transform);
            contentGo.transform.localPosition = Vector3.zero;
            contentGo.transform.localScale = Vector3.one;
            contentGo.transform.SetAsFirstSibling();
        }
    }
}
