/*
 * A grid record that keeps a stack of per-layer records, starting empty.
 */
using System.Collections.Generic;

public class GridStateMultiLayerRecord : GridStateRecord
{
    public Stack<GridStateRecord> stackLayers;

    public GridStateMultiLayerRecord()
    {
        stackLayers = new Stack<GridStateRecord>();
    }
}
