/*
 * Builds area metadata of the form page_index. Right-side areas use the page after leftPageNumber,
 * and the index becomes 1-based, so left page 4, right side, index 0 gives 5_1. Reset does
 * nothing.
 */
using System;
using UnityEngine;
using EduUtils.Interface.VirtualRevista.Areas.Internal;

[CreateAssetMenu(
    fileName = "VirutalBookMetadadaGenerator",
    menuName = "ScriptableObjects/VirtualBookMetadataGenerator",
    order = 1)]
public class VirtualBookMetadataGenerator : AbstractMetadataGenerator {
    public override string Generate(DrawnArea area, int leftPageNumber, int indexOnPage) {
        int pageNumber = area.Side == DrawnArea.DrawSide.Left ? leftPageNumber : leftPageNumber + 1;
        return String.Format("{0}_{1}", pageNumber, indexOnPage + 1);
    }

    public override void Reset() {
        return;
    }
}
