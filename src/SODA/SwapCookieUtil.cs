/*
 * Resolves player swaps, prop combinations and cascades on a match-three grid, where each cell's
 * key is MapSize.x * row + col inside the sub-board bounds that TileMap reports. swapOperate sorts
 * a swap into prop+prop, prop+element or element+element. An element swap is made in memory, and
 * the runs around both tiles are measured. The best shape found (five-plus, T, four, 2x2 square,
 * three) is rewarded; if none is found, the tiles are animated back. Prop pairs are dispatched by
 * tag to handlers that tween the tiles and then, in LeanTween completion callbacks, clear crosses,
 * lines, blocks or expanding rings. CheckAutoMatch applies the same shape ladder to cascades, and
 * isMatch3Enable searches for any legal move.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Random = UnityEngine.Random;

namespace SODA
{
    /// <summary>
    /// Every method is static. Apart from the empty constructor, the only state the class keeps is
    /// the six scratch lists used by CheckAutoMatch. Everything else it reads or writes lives on
    /// the tiles, the named layers and the TileMap and LevelDataMapUtil singletons.
    /// </summary>
    public class SwapCookieUtil
    {
        public SwapCookieUtil()
        {
        }

        #region 名称交换
        /// <summary>
        /// Returns true when the move stands and false when the two tiles are swapped back. The
        /// order of tests matters. Prop+prop, and a five prop that takes effect on an element,
        /// return before any chain is measured. Every other swap goes through the chain search,
        /// including a non-five prop with a plain element. There each shape is tried on the src
        /// tile's runs before the des tile's, and the first shape found wins.
        /// </summary>
        public static bool swapOperate(ref Tile srcTile, ref Tile desTile)
        {
            string strSrcTag = srcTile.m_strTag;
            string strDesTag = desTile.m_strTag;   
  
            /** 检查是不是道具+道具或者道具+元素 直接交换时处理 **/
            bool bIsSrcTileProp = (strSrcTag.Contains("elem") && strSrcTag.Contains("_") && !strSrcTag.Contains("_bottle"));
            // A tile counts as a prop when its tag contains "elem" and "_" but not "_bottle". So
            // "elem_5" qualifies, while "elem1_bottle" and any element tag without an underscore
            // do not.
            bool bIsDesTileProp = (strDesTag.Contains("elem") && strDesTag.Contains("_") && !strDesTag.Contains("_bottle"));
            if (bIsSrcTileProp && bIsDesTileProp)
            {
                // Any two props combine, whatever their shapes. swapOperatePropAndProp starts
                // their effect, and this path adds 2 to m_nAutoMatchNum and keeps the move without
                // measuring any chain.
                swapOperatePropAndProp(ref srcTile, ref desTile);
                LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 2;
                return true;
            }
            else if (bIsSrcTileProp || bIsDesTileProp)
            {
                // swapOperatePropAndElem returns true only when one tag contains "_5" and neither
                // tile is a nut, balloon, rainbowcake or pretzel. When it returns false, control
                // falls through to the ordinary chain search below. For example, a line prop
                // swapped with a plain element is then matched like any other tile.
                bool bEffectOk = swapOperatePropAndElem(ref srcTile, ref desTile);
                if (bEffectOk)
                {
                    LevelDataMapUtil.instance.m_curTileMap.m_bSwapProp5AndBaseElem = true;
                    LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 3;
                    // This runs after the five prop's hits have been scheduled. The variant passed
                    // to swapTwoTile lets only the non-five tile's tween restore its stable flag;
                    // the five keeps waiting for the delayed reset that swapOperatePropAndElem set
                    // up.
                    swapProp5AndElemTile(ref srcTile, ref desTile);
                    return true;
                }
            }
            else /** default **/
            {
                /** do nothing **/
            }
            /** 计算交换之后的行和列 */
            srcTile.m_bStableFlag = false;
            // Both tiles are unstable from here until SodaUtil.setStableFlag runs at the end of
            // the swap tween or of the swap-back ping-pong.
            desTile.m_bStableFlag = false;
            Vector3 srcTilePos = srcTile.gameObject.transform.position;
            // The world positions are read before the in-memory swap. Both the forward tweens and
            // the swap-back tweens below therefore work from where the objects stood when the
            // player moved them.
            Vector3 desTilePos = desTile.gameObject.transform.position;
            // The grid is swapped in memory before any chain is measured, so the runs reflect the
            // board as it would be after the move. If nothing matches, the same call further down
            // swaps it back.
            SodaUtil.swapTileInMemory(ref srcTile, ref desTile);
            List<Tile> srcHorizontalChain = new List<Tile>();
            // Each count includes the tile itself, so 3 already means a run of three. The four
            // lists stay alive for the whole method because the shape tests below reuse them. Some
            // of those tests hand back the very same list object as their result chain, and
            // getTChain appends to it.
            int srcHorChain = getHorizontalChain(srcTile, srcHorizontalChain);
            List<Tile> srcVerticalChain = new List<Tile>();
            int srcVerChain = getVerticalChain(srcTile, srcVerticalChain);
            List<Tile> desHorizontalChain = new List<Tile>();
            int desHorChain = getHorizontalChain(desTile, desHorizontalChain);
            List<Tile> desVerticalChain = new List<Tile>();
            int desVerChain = getVerticalChain(desTile, desVerticalChain);
            // Any straight run of three or more on either tile starts the move tweens here. A 2x2
            // square leaves every run below three, which is why the square branch further down
            // starts its own tweens.
            if (srcHorChain >= 3 || srcVerChain >= 3 || desHorChain >= 3 || desVerChain >= 3)
            {
                LTDescr ltMoveSrcTile = LeanTween.move(srcTile.gameObject, srcTilePos, Config.SWAPTIME);
                LTDescr ltMoveDesTile = LeanTween.move(desTile.gameObject, desTilePos, Config.SWAPTIME);
                ltMoveSrcTile.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(srcTile.gameObject);
                ltMoveDesTile.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(desTile.gameObject);
            }
            int nRow = srcTile.m_nRow;
            int nCol = srcTile.m_nCol;
            int nkey = (int)((LevelDataMapUtil.instance.m_curTileMap.MapSize.x * nRow) + nCol);
            TileLayer elemBaseLayer = SodaUtil.getLayerByName("elem");
            bool bCheckDesChain = false;
            bool bSwapMatched = false;
            bool bCheckSrcChain = false;
            /** 查找五连及五以上，然后插入消除list队列 */
            List<Tile> chain = new List<Tile>();
            // Shapes are tried from the highest reward down: five-plus, T or L, four, square, then
            // three. At each level the src tile's runs come first, and the des tile's are used
            // only if the src side fails. When both sides qualify, the src side therefore gets the
            // reward and the des side is examined afterwards.
            bool bFind = get5PlusChain(ref srcHorizontalChain, ref srcVerticalChain, ref chain);
            if (!bFind)
            {
                bFind = get5PlusChain(ref desHorizontalChain, ref desVerticalChain, ref chain);
                if (bFind)
                {
                    // bCheckSrcChain means the match was found on the des side. It stops bCheckDesChain
                    // being set, and the src side is then re-checked in the else-if below.
                    bCheckSrcChain = true;
                }
            }
            if (bFind)
            {
                // For a five-plus, the result list is one of the run lists, which begins with the
                // tile itself, so index 0 is the cell the player moved. isCanReward moves that
                // entry to index 1 only when it already holds a T prop. Clearing the subtag keeps
                // the new five from matching the non-empty subtag test used when a five is fired.
                chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_5; /** 可消除，奖励五消道具 */
                chain[0].m_strSamekindSubTag = string.Empty;
                if (!bCheckSrcChain)
                {
                    bCheckDesChain = true;
                }
                bSwapMatched = true;
                // Passing false marks a player swap. The flash and the collapse point then use the
                // grid cell of index 0 rather than the object's transform, which is still
                // tweening. Index 0 is both the tile that received the reward type and the point
                // the other tiles slide into.
                rewardPropElems(ref chain, false, 0);
                // Each reward level adds its own weight to m_nAutoMatchNum: five-plus 5, T 3, four
                // 2, square 2 and plain three 1. checkOperateMatch3 and CheckAutoMatch use the
                // same weights.
                LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 5;
            }
            else
            {
                /** 是否交换处形成了T转换道具，'ー'型 或者 'T' 再或者 'L'型 **/
                 bFind = getTChain(ref srcHorizontalChain, ref srcVerticalChain, ref chain);
                if (!bFind)
                {
                    // getTChain needs a run of at least three in both directions through the same
                    // tile. For a horizontal run of 3 and a vertical run of 3 it returns the five
                    // distinct cells, with the shared cell counted once.
                    bFind = getTChain(ref desHorizontalChain, ref desVerticalChain, ref chain);
                    if (bFind)
                    {
                        bCheckSrcChain = true;
                    }
                }
                if (bFind)
                {
                    chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_T; /** 可消除，奖励T道具 */
                    if (!bCheckSrcChain)
                    {
                        bCheckDesChain = true;
                    }
                    bSwapMatched = true;
                    rewardPropElems(ref chain, false, 0);
                    LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 3;
                }
                else
                {
                    /** 是否交换处形成了填充道具，四连 */
                    bFind = get4Chain(ref srcHorizontalChain, ref srcVerticalChain, ref chain);
                    if (!bFind)
                    {
                        bFind = get4Chain(ref desHorizontalChain, ref desVerticalChain, ref chain);
                        if (bFind)
                        {
                            bCheckSrcChain = true;
                        }
                    }
                    if (bFind)
                    {
                        // A horizontal run of exactly four on either side gives a 4V prop;
                        // otherwise the prop is 4H. For example, a horizontal four on the des side
                        // with srcHorChain at 2 still yields 4V. checkOperateMatch3 and
                        // CheckAutoMatch follow the same horizontal-to-4V rule.
                        if (srcHorChain == 4 || desHorChain == 4)
                        {
                            chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_4V; /** 可消除，奖励4V道具 */
                        }
                        else
                        {
                            chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_4H; /** 可消除，奖励4H道具 */
                        }
                        if (!bCheckSrcChain)
                        {
                            bCheckDesChain = true;
                        }
                        bSwapMatched = true;
                        rewardPropElems(ref chain, false, 0);
                        LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 2;
                    }
                    else
                    {
                        /** 是否交换处[srcTile] 形成 四方矩阵 */
                        List<Tile> squareList = new List<Tile>();
                        List<Tile> sortList = new List<Tile>();
                        // The square test works from the tiles themselves rather than from the run
                        // lists, and it checks the src tile before the des tile. It is reached
                        // only when neither tile produced a five-plus, a T or a straight four.
                        bool bFindSquare = getSquareChain(ref srcTile, ref squareList, ref sortList);
                        if (!bFindSquare)
                        {
                            bFindSquare = getSquareChain(ref desTile, ref squareList, ref sortList);
                            if (bFindSquare)
                            {
                                bCheckSrcChain = true;
                            }
                        }
                        
                        if (bFindSquare)
                        {
                            LTDescr ltMoveSrcTile = LeanTween.move(srcTile.gameObject, srcTilePos, Config.SWAPTIME);
                            LTDescr ltMoveDesTile = LeanTween.move(desTile.gameObject, desTilePos, Config.SWAPTIME);
                            ltMoveSrcTile.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(srcTile.gameObject);
                            ltMoveDesTile.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(desTile.gameObject);

                            // getSquareChain puts the tile it started from at index 0 unless that
                            // tile holds a T prop, so the fish reward goes to the swapped cell.
                            squareList[0].m_enumRewardPropType = enumPROPTYPE.PropType_FISH; /** 可消除，奖励四方矩阵道具 */
                            if (!bCheckSrcChain)
                            {
                                bCheckDesChain = true;
                            }
                            bSwapMatched = true;
                            rewardPropElems(ref squareList, false, 0);
                            LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 2;
                        }
                        else
                        {
                            /** 是否交换处能形成三连 */
                            bFind = get3Chain(ref srcHorizontalChain, ref srcVerticalChain, ref chain);
                            if (!bFind)
                            {
                                bFind = get3Chain(ref desHorizontalChain, ref desVerticalChain, ref chain);
                                if (bFind)
                                {
                                    bCheckSrcChain = true;
                                }
                            }
                            if (bFind)
                            {
                                // A plain three earns no prop. dealMatch3Chain only marks the
                                // tiles for removal and runs the jam, jam-fish and rainbow-cake
                                // checks.
                                dealMatch3Chain(ref chain);
                                if (!bCheckSrcChain)
                                {
                                    bCheckDesChain = true;
                                }
                                bSwapMatched = true;
                                LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 1;
                            }
                            else
                            {
                                /** do nothing */
                            }
                        }
                    }
                }
            }
            // Once one side has matched, the other side gets a full shape check of its own, so a
            // single move can resolve a match on each tile. bCheckDesChain means the src side
            // matched first, and the else branch covers a first match on the des side. Neither
            // check runs when nothing matched.
            if (bCheckDesChain) /** 判断下另外一个点是否可以生成五个元素 */
            {
                List<Tile> checkChain = new List<Tile>();
                // The des run lists were measured before any reward was applied.
                // checkOperateMatch3 works from those saved lists plus a fresh square test from
                // desTile.
                bool bCheckDesResult = checkOperateMatch3(ref desTile, ref desHorizontalChain, ref desVerticalChain, ref checkChain);
                bSwapMatched = bSwapMatched | bCheckDesResult;
            }
            else if (bSwapMatched)
            {
                List<Tile> checkChain = new List<Tile>();
                bool bCheckSrcResult = checkOperateMatch3(ref srcTile, ref srcHorizontalChain, ref srcVerticalChain, ref checkChain);
                bSwapMatched = bSwapMatched | bCheckSrcResult;
            }
            if (bSwapMatched)
            {
                return true;
            } else 
            /** 交换不成功，交换回来 */
            {
                // The second in-memory swap restores the grid exactly as it was before the move.
                SodaUtil.swapTileInMemory(ref srcTile, ref desTile);
                
                // A ping-pong loop with two repeats sends each object to the other tile's original
                // position and back, showing a rejected move. setStableFlag runs only after the
                // whole loop ends.
                LTDescr ltMoveSrcTile = LeanTween.move(srcTile.gameObject, desTilePos, Config.SWAPTIME).setRepeat(2).setLoopPingPong() ;
                LTDescr ltMoveDesTile = LeanTween.move(desTile.gameObject, srcTilePos, Config.SWAPTIME).setRepeat(2).setLoopPingPong() ;

                ltMoveSrcTile.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(srcTile.gameObject);
                ltMoveDesTile.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(desTile.gameObject);                
            }         
            return false;
        }

        /**
         * 检查swap的 道具 是否能消除别的普通道具
         * **/
        public static bool checkOperateMatch3(ref Tile desTile, ref List<Tile> horizontalChain, ref List<Tile> verticalChain, ref List<Tile> chain)
        {
            // Applies the same shape ladder as swapOperate to one tile's saved runs and returns at
            // the first hit, without starting any tweens. The reward type is always written to
            // chain[0], and rewardPropElems is always called as a player swap with index 0. The
            // square test starts from the tile passed in, not from the lists.
            bool bFind = get5PlusChain(ref horizontalChain, ref verticalChain, ref chain);
            if (bFind)
            {
                chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_5; /** 可消除，奖励5道具 */
                chain[0].m_strSamekindSubTag = string.Empty;
                rewardPropElems(ref chain, false, 0);
                LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 5;
                return true;
            }
            
            // On success getTChain leaves chain as the same object as horizontalChain with the
            // vertical cells appended, so horizontalChain grows too. The method returns straight
            // away, so nothing below reads the grown list.
            bFind = getTChain(ref horizontalChain, ref verticalChain, ref chain);
            if (bFind)
            {
                chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_T; /** 可消除，奖励T道具 */
                rewardPropElems(ref chain, false, 0);
                LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 3;
                return true ;
            }
 
            bFind = get4Chain(ref horizontalChain, ref verticalChain, ref chain);
            if (bFind)
            {
                // horizontalChain.Count is still the raw run length here, because get5PlusChain
                // and getTChain only alias or extend it on success. Exactly four horizontally
                // means 4V, matching swapOperate.
                if (horizontalChain.Count == 4)
                {
                    chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_4V; /** 可消除，奖励4V道具 */
                }
                else
                {
                    chain[0].m_enumRewardPropType = enumPROPTYPE.PropType_4H; /** 可消除，奖励4H道具 */
                }
                rewardPropElems(ref chain, false, 0);
                LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 2;
                return true;
            }
            
            List<Tile> squareList = new List<Tile>();
            List<Tile> sortList = new List<Tile>();
            bool bFindSquare = getSquareChain(ref desTile, ref squareList, ref sortList);
            if (bFindSquare)
            {
                squareList[0].m_enumRewardPropType = enumPROPTYPE.PropType_FISH; /** 可消除，奖励四方矩阵道具 */
                rewardPropElems(ref squareList, false, 0);
                LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 2;
                return true;
            }
            
            bFind = get3Chain(ref horizontalChain, ref verticalChain, ref chain);
            if (bFind)
            {
                dealMatch3Chain(ref chain);
                LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum = LevelDataMapUtil.instance.m_curTileMap.m_nAutoMatchNum + 1;
                return true;
            }
           
            return false;
        }
        #endregion

        #region  道具交换
        /**
         * 道具交换
         * */
        public static void swapOperatePropAndProp(ref Tile srcTile, ref Tile desTile)
        {
            // Jam spreads only when exactly one of the two tiles sits on a jam grid. The jam then
            // grows onto the other tile's grid after 0.1 s, and that other tile is flagged to grow
            // jam unless it is a five prop. When both or neither are jam grids, nGridKey stays -1
            // and nothing is scheduled.
            bool bIsSrcJam = SodaJamUtil.isJamGridByTile(srcTile);
            bool bIsDesJam = SodaJamUtil.isJamGridByTile(desTile);
            if (bIsSrcJam || bIsDesJam)
            {
                /** src XOR des **/
                int nGridKey = -1;
                if (bIsSrcJam && !bIsDesJam)
                {
                    // Grid key example: with MapSize.x = 9, a tile at row 2, column 3 has key 9 *
                    // 2 + 3 = 21.
                    nGridKey = (int)(LevelDataMapUtil.instance.m_curTileMap.MapSize.x * desTile.m_nRow + desTile.m_nCol);
                    if (desTile.m_enumPropType != enumPROPTYPE.PropType_5)
                    {
                        desTile.m_bNeedGrowJam = true;
                    }
                }
                else if (!bIsSrcJam && bIsDesJam)
                {
                    nGridKey = (int)(LevelDataMapUtil.instance.m_curTileMap.MapSize.x * srcTile.m_nRow + srcTile.m_nCol);
                    if (srcTile.m_enumPropType != enumPROPTYPE.PropType_5)
                    {
                        srcTile.m_bNeedGrowJam = true;
                    }
                }

                if (nGridKey != -1)
                {                    
                    SodaJamUtil.delayGrowJam(nGridKey, 0.1f);
                }
            }

            // Dispatch uses the GameObject tags read here, not m_enumPropType, which is cleared on
            // both tiles first. A tag's kind is the first of these substrings it contains, tested
            // in the order _fish, _4V, _4H, _T, _5.
            string srcTag = srcTile.gameObject.tag;
            string desTag = desTile.gameObject.tag;
            Tile tile5 = null;
            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;

            // The pairings are as follows. A fish with any non-five prop goes to
            // useFishAndPropSwap, and two line props of either direction go to swap4HV. A line
            // with a T goes to use4HVAndTSwap, and two Ts go to useTwoBombTSwap. Any pair with a
            // five reaches useProp5AndOtherPropSwap with the five first. Tags matching none of
            // these leave the pair with cleared prop types and nothing else done.
            if (srcTag.Contains("_fish"))
            {
                if (desTag.Contains("_fish"))
                {
                    useFishAndPropSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_4V"))
                {
                    useFishAndPropSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_4H"))
                {
                    useFishAndPropSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_T"))
                {
                    useFishAndPropSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_5"))
                {
                    tile5 = desTile;
                    fishAnd5Swap(ref srcTile, ref desTile);
                }
                else
                {
                    /** do nothing */
                }
            }
            else if (srcTag.Contains("_4V"))
            {
                if (desTag.Contains("_fish"))
                {
                    useFishAndPropSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_4V"))
                {
                    two4VSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_4H"))
                {
                    swap4HV(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_T"))
                {
                    use4HVAndTSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_5"))
                {
                    tile5 = desTile;
                    swap4Vand5(ref srcTile, ref desTile);
                }
                else
                {
                    /** do nothing */
                }
            }
            else if (srcTag.Contains("_4H"))
            {
                if (desTag.Contains("_fish"))
                {
                    useFishAndPropSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_4V"))
                {
                    swap4HV(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_4H"))
                {
                    two4HSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_T"))
                {
                    use4HVAndTSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_5"))
                {
                    tile5 = desTile;
                    swap4Hand5(ref srcTile, ref desTile);
                }
                else
                {
                    /** do nothing */
                }
            }
            else if (srcTag.Contains("_T"))
            {
                if (desTag.Contains("_fish"))
                {
                    useFishAndPropSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_4V"))
                {
                    use4HVAndTSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_4H"))
                {
                    use4HVAndTSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_T"))
                {
                    useTwoBombTSwap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_5"))
                {
                    tile5 = desTile;
                    swapTand5(ref srcTile, ref desTile);
                }
                else
                {
                    /** do nothing */
                }
            }
            else if (srcTag.Contains("_5"))
            {
                tile5 = srcTile;
                if (desTag.Contains("_fish"))
                {
                    fishAnd5Swap(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_4V"))
                {
                    swap4Vand5(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_4H"))
                {
                    swap4Hand5(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_T"))
                {
                    swapTand5(ref srcTile, ref desTile);
                }
                else if (desTag.Contains("_5"))
                {
                    // Two fives also go through useProp5AndOtherPropSwap. When its tween
                    // completes, UseProp5AndOtherPropFun sees "_5" in the second tag and hands
                    // both tiles to two5Swap.
                    useProp5AndOtherPropSwap(ref srcTile, ref desTile);
                }
                else
                {
                    /** do nothing */
                }
            }
            else
            {
                /** do nothing */
            }
        }
        #endregion

        #region 道具和元素交换
        /**
         * 道具和元素交换
         * */
        public static bool swapOperatePropAndElem(ref Tile srcTile, ref Tile desTile)
        {
            // This reads m_strTag, not the GameObject tag that swapOperatePropAndProp dispatches
            // on.
            string srcTag = srcTile.m_strTag;
            string desTag = desTile.m_strTag;
            // These tags block the five prop's effect. Returning false sends swapOperate on to its
            // ordinary chain search.
            if (srcTag.Contains("nut") || desTag.Contains("nut") || srcTag == "balloon" || desTag == "balloon" || srcTag == "rainbowcake" || desTag == "rainbowcake" || srcTag == "pretzel" || desTag == "pretzel")
            {
                return false;
            }

            enumPROPTYPE propType = enumPROPTYPE.PropType_NULL;
            // Only a five prop has an effect against a plain element here. For any other prop the
            // method returns false before touching the board.
            if (srcTag.Contains("_5") || desTag.Contains("_5"))
            {
                propType = enumPROPTYPE.PropType_5;
            }
            else
            {
                return false;
            }
            TileLayer elemBaseLayer = SodaUtil.getLayerByName("elem");
            TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");
            TileLayer cocLayer = SodaUtil.getLayerByName("coc");
            TileLayer ice = SodaUtil.getLayerByName("ice");
            TileLayer net = SodaUtil.getLayerByName("net");
            TileLayer trans = SodaUtil.getLayerByName("trans");
            TileLayer netTerrain = SodaUtil.getLayerByName("netTerrain");

            bool bIsSrcProp = true;
            Tile propTile = srcTile;
            Tile targetTile = desTile;
            string strPropTag = srcTag;
            string strTargetTag = desTag;
            // By default the src tile is the prop. The roles flip only when the des tag is exactly
            // "elem_5"; a five on the src side keeps the default.
            if (desTag == "elem_5")
            {
                strPropTag = desTag;
                bIsSrcProp = false;
                propTile = desTile;
                targetTile = srcTile;
                strTargetTag = srcTag;
            }

            if (propType == enumPROPTYPE.PropType_5)
            {
                enumParticleEffectType effectType = enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY;
                ParticleEffectObj effectObj = ParticleEffectObj.CreateAndShow(propTile, effectType);

                TileMap.GetInstance().m_bGridStableFlag = false;
                TileMap.GetInstance().m_bCheckUseProp5 = true;
                float extraDelay = 0.25f;
                int subStartX = TileMap.GetInstance().getSubBoardStartX();
                int subStartY = TileMap.GetInstance().getSubBoardStartY();
                int subEndX = TileMap.GetInstance().getSubBoardEndX();
                int subEndY = TileMap.GetInstance().getSubBoardEndY();
                // Scans every cell of the sub-board with i as the column and j as the row, so the
                // key is MapSize.x * j + i. Each element sharing the target's non-empty same-kind
                // subtag gets a delayUseProp5 hit from the prop after 0.25 s, unless a cookie, coc
                // or trans tile covers its cell. TileMap's grid-stable flag is cleared and
                // m_bCheckUseProp5 is set before any hit is scheduled.
                for (int i = subStartX; i < subEndX; i++)
                {
                    for (int j = subStartY; j < subEndY; j++)
                    {
                        int nkey = (int)(TileMap.GetInstance().MapSize.x * j + i);
                        Tile tile = elemBaseLayer.Tiles[nkey];
                        // An empty subtag never counts as a match, so tiles whose subtag was
                        // cleared, such as rewarded fives, are not hit. If the target itself has
                        // an empty subtag, nothing is hit at all.
                        if (tile != null && tile.m_strSamekindSubTag != string.Empty && tile.m_strSamekindSubTag == targetTile.m_strSamekindSubTag)
                        {                            
                            Tile cookieTile = cookieLayer.Tiles[nkey];
                            if (cookieTile != null)
                            {
                                continue;
                            }
                            Tile cocTile = cocLayer.Tiles[nkey];
                            if (cocTile != null)
                            {
                                continue;
                            }
                            
                            Tile transTile = trans.Tiles[nkey];
                            if (transTile != null)
                            {
                                continue;
                            }
                            TileMap.GetInstance().delayUseProp5(propTile, tile, extraDelay);

                            // checkProp5TargetJamEnable receives both swapped tiles plus the cell
                            // being hit, once for every element hit.
                            SodaJamUtil.checkProp5TargetJamEnable(srcTile, desTile, tile);
                        }
                    }
                }
                targetTile.m_bStableFlag = false;

                // Both swapped tiles stay unstable for SodaUtil.m_fProp5Time plus the 0.25 s
                // delay. That is also the duration of the prop's scale tween below.
                TileMap.GetInstance().delaySetElemStableFlag(SodaUtil.m_fProp5Time + extraDelay, targetTile);
                propTile.m_bStableFlag = false;
                TileMap.GetInstance().delaySetElemStableFlag(SodaUtil.m_fProp5Time + extraDelay, propTile);
                
                // The prop's own type is cleared and it grows to 1.1 scale over the effect time.
                // removeProp5 runs when that scale tween completes.
                propTile.m_nRemoveType = 3;
                propTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
                LTDescr ltLToScale = LeanTween.scale(propTile.gameObject, new Vector3(1.1f, 1.1f, 1f), SodaUtil.m_fProp5Time + extraDelay);
                ltLToScale.setOnComplete(TileMap.GetInstance().removeProp5).setOnCompleteParam(propTile.gameObject);

                bool bSrcJam = SodaJamUtil.isJamGridByTile(srcTile);
                bool bDesJam = SodaJamUtil.isJamGridByTile(desTile);
                // The same one-sided jam rule as for prop pairs applies, but with a 0.2 s delay
                // and without flagging either tile.
                if (bSrcJam || bDesJam)
                {
                    int nGridKey = -1;
                    if (bSrcJam && !bDesJam)
                    {
                        nGridKey = (int)(TileMap.GetInstance().MapSize.x * desTile.m_nRow + desTile.m_nCol);
                    }
                    else if (!bSrcJam && bDesJam)
                    {
                        nGridKey = (int)(TileMap.GetInstance().MapSize.x * srcTile.m_nRow + srcTile.m_nCol);
                    }

                    if (nGridKey != -1)
                    {
                        SodaJamUtil.delayGrowJam(nGridKey, 0.2f);
                    }
                }
                
                AudioManager.instance.PlayElectricSound();
            }

            // Reached only on the five-prop path, since every other prop type returned false
            // above.
            return true;
        }   // end of swapOperatePropAndElem
        #endregion

        #region 交换元素和元素
        /// <summary>
        /// Swaps the two tiles in memory, then tweens tile1's object to srcTilePos and tile2's to
        /// desTilePos, both read before the swap. The tween time is 0.25 s times the square root of
        /// the distance: distance 1 gives 0.25 s and distance 4 gives 0.5 s. A null tile makes it
        /// return without touching either tile.
        /// </summary>
        private static void swapTwoTile(ref Tile tile1, ref Tile tile2, bool bSwap5Elem)
        {
            if (tile1 == null || tile2 == null){
                return;
            }
            tile1.m_bStableFlag = false;
            tile2.m_bStableFlag = false;
            Vector3 srcTilePos = tile1.gameObject.transform.position;
            Vector3 desTilePos = tile2.gameObject.transform.position;
            SodaUtil.swapTileInMemory(ref tile1, ref tile2);
            float distance = Vector3.Distance(srcTilePos, desTilePos);
            float moveDist = (float)(Math.Pow((double)distance, 0.5));
            float moveDelay = 0.25f * moveDist / 1f;
            LTDescr ltMoveSrcTile = LeanTween.move(tile1.gameObject, srcTilePos, moveDelay);
            LTDescr ltMoveDesTile = LeanTween.move(tile2.gameObject, desTilePos, moveDelay);

            // With bSwap5Elem set, only the tile not tagged "elem_5" gets its stable flag back
            // from its tween. In the swapOperate flow, the five waits for the delayed reset
            // scheduled by swapOperatePropAndElem.
            if (!bSwap5Elem)
            {
                ltMoveSrcTile.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(tile1.gameObject);
                ltMoveDesTile.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(tile2.gameObject);
            }
            else
            {
                if (tile1.m_strTag == "elem_5")
                {
                    ltMoveDesTile.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(tile2.gameObject);
                }
                else
                {
                    ltMoveSrcTile.setOnComplete(SodaUtil.setStableFlag).setOnCompleteParam(tile1.gameObject);
                }
            }
        }
        public static void swapTwoTile(ref Tile tile1, ref Tile tile2)
        {
            swapTwoTile(ref tile1, ref tile2, false);
        }
        public static void swapProp5AndElemTile(ref Tile tile1, ref Tile tile2)
        {
            swapTwoTile(ref tile1, ref tile2, true);
        }
        #endregion

        #region 水平竖直方向相同元素
        /**
         * 获取水平方向的相同元素
         * */
        public static int getHorizontalChain(Tile curTile, List<Tile> chain)
        {
            // Clears the list first. A null tile or a missing elem layer returns 0 with the list
            // empty. Otherwise the tile is added first, then same-kind neighbours to the right up
            // to getSubBoardEndX (exclusive), then to the left down to getSubBoardStartX. Each
            // walk stops at an empty cell or a tile of another kind, as judged by
            // curTile.isSameKind.
            chain.Clear();
            if (curTile == null)
            {
                return 0;
            }

            TileLayer elemLayer = SodaUtil.getLayerByName("elem");
            if (elemLayer == null){
                return 0;
            }
            chain.Add(curTile); // add self
            int nRow = curTile.m_nRow;
            int nCol = curTile.m_nCol + 1;
            while (nCol < TileMap.GetInstance().getSubBoardEndX())
            {
                int nkey = (int)((nRow * TileMap.GetInstance().MapSize.x) + nCol);
                Tile rtile = elemLayer.Tiles[nkey];
                if (null == rtile)
                {
                    break;
                }

                bool bIsSameElemKind = curTile.isSameKind(rtile);
                if (bIsSameElemKind)
                {
                    chain.Add(rtile);
                    nCol++;
                }
                else
                {
                    break;
                }
            }

            nCol = curTile.m_nCol - 1;
            while (nCol >= TileMap.GetInstance().getSubBoardStartX())
            {
                int nkey = (int)((nRow * TileMap.GetInstance().MapSize.x) + nCol);
                Tile rtile = elemLayer.Tiles[nkey];
                if (null == rtile)
                {
                    break;
                }

                bool bIsSameElemKind = curTile.isSameKind(rtile);
                if (bIsSameElemKind)
                {
                    chain.Add(rtile);
                    nCol--;
                }
                else
                {
                    break;
                }
            }

            // The list is ordered self, rightwards, leftwards, not by column. Example: columns 0
            // to 4 holding A A A A B, started at column 2, give [col 2, col 3, col 1, col 0] and a
            // count of 4.
            return chain.Count;
        }

        /**
         * 获取竖直方向相同元素
         * */
        public static int getVerticalChain(Tile curTile, List<Tile> chain)
        {
            // Same walk as getHorizontalChain but along the column. Increasing rows up to
            // getSubBoardEndY (exclusive) come first, then decreasing rows down to
            // getSubBoardStartY, with the tile itself at index 0.
            chain.Clear();
            if (curTile == null)
            {
                return 0;
            }

            TileLayer elemLayer = SodaUtil.getLayerByName("elem");
            if (elemLayer == null)
            {
                return 0;
            }
            chain.Add(curTile); // add self
            int nCol = curTile.m_nCol;
            int nRow = curTile.m_nRow + 1;
            while (nRow < TileMap.GetInstance().getSubBoardEndY())
            {
                int nkey = (int)((nRow * TileMap.GetInstance().MapSize.x) + nCol);
                Tile rtile = elemLayer.Tiles[nkey];
                if (null == rtile)
                {
                    break;
                }

                bool bIsSameElemKind = curTile.isSameKind(rtile);
                if (bIsSameElemKind)
                {
                    chain.Add(rtile);
                    nRow++;
                }
                else
                {
                    break;
                }
            }

            nRow = curTile.m_nRow - 1;
            while (nRow >= TileMap.GetInstance().getSubBoardStartY())
            {
                int nkey = (int)((nRow * TileMap.GetInstance().MapSize.x) + nCol);
                Tile rtile = elemLayer.Tiles[nkey];
                if (null == rtile)
                {
                    break;
                }

                bool bIsSameElemKind = curTile.isSameKind(rtile);
                if (bIsSameElemKind)
                {
                    chain.Add(rtile);
                    nRow--;
                }
                else
                {
                    break;
                }
            }
            return chain.Count;
        }
        #endregion
        
        #region 元素消除组合
        /**
         * 获取可以替换的奖励道具
         * */
        private static bool isCanReward(List<Tile> chain)
        {
            // A run is rewardable only if none of its tiles is null, already has a reward prop, or
            // still has cells on its drop path. Every caller checks the count first and reaches
            // this only with runs of three or more, so chain[0] and chain[1] exist for the swap
            // below.
            int nCount = chain.Count;
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                Tile curTile = chain[nIndex];
                if (curTile == null)
                {
                    return false;
                }
                if (curTile.m_bHasRewardProp == true)
                {
                    return false;
                }
                int nDropCount = curTile.m_dropPath.Count;
                if (nDropCount > 0)
                {
                    return false;
                }
            }

            Tile firstTile = chain[0];
            // When the first tile already holds a T prop, it trades places with the second inside
            // the caller's own list, so the reward written to index 0 lands on a different tile.
            // The run list is changed in place even though the method only reports true or false.
            if (firstTile.m_enumPropType == enumPROPTYPE.PropType_T)
            {
                Tile secondTile = chain[1];
                chain[0] = secondTile;
                chain[1] = firstTile;
            }

            return true;
        }
        
        /// <summary>
        /// Prefers a horizontal run of five or more over a vertical one. The chain parameter is set
        /// to the run list itself, not a copy, so later changes through either name affect both. On
        /// failure, chain is left pointing at horizontalChain.
        /// </summary>
        public static bool get5PlusChain(ref List<Tile> horizontalChain, ref List<Tile> verticalChain, ref List<Tile> chain)
        {
            int horCount = horizontalChain.Count;
            int verCount = verticalChain.Count;
            if (horCount >= 5 && isCanReward(horizontalChain))
            {
                chain = horizontalChain;
                return true;
            }
            else if (verCount >= 5 && isCanReward(verticalChain))
            {
                chain = verticalChain;
                return true;
            }
            chain = horizontalChain;
            return false;
        }

        /// <summary>
        /// Needs both runs to reach three and both to pass isCanReward. chain becomes the
        /// horizontal list itself, and vertical cells not already present by row and column are
        /// appended to it, so the caller's horizontal list grows too. Example: horizontal [c, r, l]
        /// and vertical [c, d1, d2] give [c, r, l, d1, d2].
        /// </summary>
        public static bool getTChain(ref List<Tile> horizontalChain, ref List<Tile> verticalChain, ref List<Tile> chain)
        {
            int horCount = horizontalChain.Count;
            int verCount = verticalChain.Count;
            if (horCount >= 3 && verCount >= 3 && isCanReward(horizontalChain) && isCanReward(verticalChain))
            {
                chain = horizontalChain;
                for (int i = 0; i < verCount; i++)
                {
                    Tile tile = verticalChain[i];
                    bool bCheckInHorChain = false;
                    for (int j = chain.Count, x = 0; x < j; x++)
                    {
                        Tile secTile = chain[x];
                        if (secTile.m_nCol == tile.m_nCol && secTile.m_nRow == tile.m_nRow)
                        {
                            bCheckInHorChain = true;
                            break;
                        }
                    }
                    if (!bCheckInHorChain)
                    {
                        chain.Add(tile);
                    }
                }
                return true;
            }
            chain = horizontalChain;
            return false;
        }
        
        /// <summary>
        /// Matches a run of exactly four, so runs of five or more are left to get5PlusChain. When
        /// both runs are four, the horizontal one is preferred; on failure, chain points at
        /// horizontalChain.
        /// </summary>
        public static bool get4Chain(ref List<Tile> horizontalChain, ref List<Tile> verticalChain, ref List<Tile> chain)
        {
            int horCount = horizontalChain.Count;
            int verCount = verticalChain.Count;
            if (horCount == 4 && isCanReward(horizontalChain))
            {
                chain = horizontalChain;
                return true;
            }
            else if (verCount == 4 && isCanReward(verticalChain))
            {
                chain = verticalChain;
                return true;
            }
            chain = horizontalChain;
            return false;
        }
        
        /// <summary>
        /// No isCanReward check is made here, because a plain three is only removed, never
        /// rewarded. The horizontal run is preferred when both reach three.
        /// </summary>
        public static bool get3Chain(ref List<Tile> horizontalChain, ref List<Tile> verticalChain, ref List<Tile> chain)
        {
            int horCount = horizontalChain.Count;
            int verCount = verticalChain.Count;
            if (horCount >= 3)
            {
                chain = horizontalChain;
                return true;
            }
            else if (verCount >= 3)
            {
                chain = verticalChain;
                return true;
            }
            chain = horizontalChain;
            return false;
        }
        
        /// <summary>
        /// Starts the chain with the tile and then tries the four 2x2 blocks that contain it. The
        /// order is (col-1, row+1), (col-1, row-1), (col+1, row-1), (col+1, row+1), skipping any
        /// block that leaves the sub-board, and the first complete block wins. A null tile returns
        /// false with both lists empty.
        /// </summary>
        public static bool getSquareChain(ref Tile curTile, ref List<Tile> chain, ref List<Tile> sortTiles)
        {
            chain.Clear();
            sortTiles.Clear();
            if (curTile == null)
            {
                return false;
            }
            chain.Add(curTile); // add self
            int nCol = curTile.m_nCol;
            int nRow = curTile.m_nRow;

            int nCol1 = nCol - 1, nRow1 = nRow + 1;
            int nCol2 = nCol - 1, nRow2 = nRow - 1;
            int nCol3 = nCol + 1, nRow3 = nRow - 1;
            int nCol4 = nCol + 1, nRow4 = nRow + 1;

            int nStartX = TileMap.GetInstance().getSubBoardStartX();
            int nStartY = TileMap.GetInstance().getSubBoardStartY();
            int nEndX = TileMap.GetInstance().getSubBoardEndX();
            int nEndY = TileMap.GetInstance().getSubBoardEndY();
            if (nCol1 >= nStartX && nRow1 < nEndY)
            {
                // For each block, the three keys are the cell one row over in the same column, the
                // diagonal cell, and the cell one column over in the same row.
                int nTileKey1 = (int)(nRow1 * TileMap.GetInstance().MapSize.x + nCol);
                int nTileKey2 = (int)(nRow1 * TileMap.GetInstance().MapSize.x + nCol1);
                int nTileKey3 = (int)(nRow * TileMap.GetInstance().MapSize.x + nCol1);
                bool bFind = getSquareChain(ref curTile, ref chain, ref sortTiles, nTileKey1, nTileKey2, nTileKey3);
                if (bFind)
                {
                    return true;
                }
            }
            if (nCol2 >= nStartX && nRow2 >= nStartY)
            {
                int nTileKey1 = (int)(nRow2 * TileMap.GetInstance().MapSize.x + nCol);
                int nTileKey2 = (int)(nRow2 * TileMap.GetInstance().MapSize.x + nCol2);
                int nTileKey3 = (int)(nRow * TileMap.GetInstance().MapSize.x + nCol2);
                bool bFind = getSquareChain(ref curTile, ref chain, ref sortTiles, nTileKey1, nTileKey2, nTileKey3);
                if (bFind)
                {
                    return true;
                }
            }
            if (nCol3 < nEndX && nRow3 >= nStartY)
            {
                int nTileKey1 = (int)(nRow3 * TileMap.GetInstance().MapSize.x + nCol);
                int nTileKey2 = (int)(nRow3 * TileMap.GetInstance().MapSize.x + nCol3);
                int nTileKey3 = (int)(nRow * TileMap.GetInstance().MapSize.x + nCol3);
                bool bFind = getSquareChain(ref curTile, ref chain, ref sortTiles, nTileKey1, nTileKey2, nTileKey3);
                if (bFind)
                {
                    return true;
                }
            }
            if (nCol4 < nEndX && nRow4 < nEndY)
            {
                int nTileKey1 = (int)(nRow4 * TileMap.GetInstance().MapSize.x + nCol);
                int nTileKey2 = (int)(nRow4 * TileMap.GetInstance().MapSize.x + nCol4);
                int nTileKey3 = (int)(nRow * TileMap.GetInstance().MapSize.x + nCol4);
                bool bFind = getSquareChain(ref curTile, ref chain, ref sortTiles, nTileKey1, nTileKey2, nTileKey3);
                if (bFind)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Succeeds only if all three other cells hold tiles of the same kind as curTile and none
        /// is already marked for removal. On success, chain holds the four block cells first, with
        /// curTile at index 0. It then holds any same-kind cells that touch the block from outside,
        /// so an L or a longer shape joins the block.
        /// </summary>
        private static bool getSquareChain(ref Tile curTile, ref List<Tile> chain, ref List<Tile> sortTiles, int tileKey1, int tileKey2, int tileKey3)
        {
            TileLayer elemLayer = SodaUtil.getLayerByName("elem");
            if (elemLayer == null)
            {
                return false;
            }
            sortTiles.Clear();
            Tile tile1 = elemLayer.Tiles[tileKey1];
            Tile tile2 = elemLayer.Tiles[tileKey2];
            Tile tile3 = elemLayer.Tiles[tileKey3];
            if (tile1 != null && tile2 != null && tile3 != null)
            {
                if (tile1.m_bIsNeedRemove || tile2.m_bIsNeedRemove || tile3.m_bIsNeedRemove)
                {
                    return false;
                }
                bool bIsSameKind1 = curTile.isSameKind(tile1);
                bool bIsSameKind2 = curTile.isSameKind(tile2);
                bool bIsSameKind3 = curTile.isSameKind(tile3);
                if (bIsSameKind1 && bIsSameKind2 && bIsSameKind3)
                {
                    chain.Add(tile1);
                    chain.Add(tile2);
                    chain.Add(tile3);
                    sortTiles.Add(chain[0]);
                    sortTiles.Add(chain[1]);
                    sortTiles.Add(chain[2]);
                    sortTiles.Add(chain[3]);

                    // Sorting by row and then by column gives a fixed layout whichever corner the
                    // search started from. [0] is (r, c), [1] is (r, c+1), [2] is (r+1, c) and [3]
                    // is (r+1, c+1), where r and c are the smallest row and column of the block.
                    sortTiles.Sort(delegate(Tile p1, Tile p2){ 
                        int nCmpRow =  p1.m_nRow.CompareTo(p2.m_nRow);
                        if (nCmpRow == 0){
                            return p1.m_nCol.CompareTo(p2.m_nCol);
                        }
                        return nCmpRow;
                    });

                    int nStartX = TileMap.GetInstance().getSubBoardStartX();
                    int nStartY = TileMap.GetInstance().getSubBoardStartY();
                    int nEndX = TileMap.GetInstance().getSubBoardEndX();
                    int nEndY = TileMap.GetInstance().getSubBoardEndY();
                    // Each corner is checked on its two outward sides, eight cells in all. [0] and
                    // [2] share the column before the block, [0] and [1] the row before it, [1]
                    // and [3] the column after it, and [2] and [3] the row after it. Example as
                    // (row, col): a block at rows 4-5 and columns 2-3 checks (4,1), (3,2), (4,4),
                    // (3,3), (5,1), (6,2), (5,4) and (6,3).
                    int nCol1Minus = sortTiles[0].m_nCol - 1;
                    int nCol3Plus = sortTiles[1].m_nCol + 1;
                    int nRow1Minus = sortTiles[0].m_nRow - 1;
                    int nRow2Plus = sortTiles[2].m_nRow + 1;
                    if (nCol1Minus >= nStartX)
                    {
                        int nTileKey5 = (int)(sortTiles[0].m_nRow * TileMap.GetInstance().MapSize.x + nCol1Minus);
                        Tile tile5 = elemLayer.Tiles[nTileKey5];
                        if (tile5 != null && tile5.isSameKind(sortTiles[0]))
                        {
                            chain.Add(tile5);
                        }
                    }
                    if (nRow1Minus >= nStartY)
                    {
                        int nTileKey5 = (int)(nRow1Minus * TileMap.GetInstance().MapSize.x + sortTiles[0].m_nCol);
                        Tile tile5 = elemLayer.Tiles[nTileKey5];
                        if (tile5 != null && tile5.isSameKind(sortTiles[0]))
                        {
                            chain.Add(tile5);
                        }
                    }
                    if (nCol3Plus < nEndX)
                    {
                        int nTileKey5 = (int)(sortTiles[1].m_nRow * TileMap.GetInstance().MapSize.x + nCol3Plus);
                        Tile tile5 = elemLayer.Tiles[nTileKey5];
                        if (tile5 != null && tile5.isSameKind(sortTiles[1]))
                        {
                            chain.Add(tile5);
                        }
                    }
                    if (nRow1Minus >= nStartY)
                    {
                        int nTileKey5 = (int)(nRow1Minus * TileMap.GetInstance().MapSize.x + sortTiles[1].m_nCol);
                        Tile tile5 = elemLayer.Tiles[nTileKey5];
                        if (tile5 != null && tile5.isSameKind(sortTiles[1]))
                        {
                            chain.Add(tile5);
                        }
                    }
                    if (nCol1Minus >= nStartX)
                    {
                        int nTileKey5 = (int)(sortTiles[2].m_nRow * TileMap.GetInstance().MapSize.x + nCol1Minus);
                        Tile tile5 = elemLayer.Tiles[nTileKey5];
                        if (tile5 != null && tile5.isSameKind(sortTiles[2]))
                        {
                            chain.Add(tile5);
                        }
                    }
                    if (nRow2Plus < nEndY)
                    {
                        int nTileKey5 = (int)(nRow2Plus * TileMap.GetInstance().MapSize.x + sortTiles[2].m_nCol);
                        Tile tile5 = elemLayer.Tiles[nTileKey5];
                        if (tile5 != null && tile5.isSameKind(sortTiles[2]))
                        {
                            chain.Add(tile5);
                        }
                    }
                    if (nCol3Plus < nEndX)
                    {
                        int nTileKey5 = (int)(sortTiles[3].m_nRow * TileMap.GetInstance().MapSize.x + nCol3Plus);
                        Tile tile5 = elemLayer.Tiles[nTileKey5];
                        if (tile5 != null && tile5.isSameKind(sortTiles[3]))
                        {
                            chain.Add(tile5);
                        }
                    }
                    if (nRow2Plus < nEndY)
                    {
                        int nTileKey5 = (int)(nRow2Plus * TileMap.GetInstance().MapSize.x + sortTiles[3].m_nCol);
                        Tile tile5 = elemLayer.Tiles[nTileKey5];
                        if (tile5 != null && tile5.isSameKind(sortTiles[3]))
                        {
                            chain.Add(tile5);
                        }
                    }
                    
                    // Same T-prop rule as isCanReward: a T at index 0 trades places with index 1,
                    // so the reward type goes to another tile.
                    Tile firstTile = chain[0];
                    if (firstTile.m_enumPropType == enumPROPTYPE.PropType_T){
                        Tile secondTile = chain[1];
                        chain[0] = secondTile;
                        chain[1] = firstTile;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the tiles span more columns than rows. Example: cells in row 3 from
        /// column 2 to column 5 give a column span of 3 against a row span of 0, so the result is
        /// true. A 2x2 block spans 1 and 1, so it gives false.
        /// </summary>
        private static bool isHorizontalNeighbors(ref List<Tile> chain)
        {
            Tile tempTile = chain[0];
            int nMinCol = tempTile.m_nCol;
            int nMinRow = tempTile.m_nRow;
            int nMaxCol = tempTile.m_nCol;
            int nMaxRow = tempTile.m_nRow;
            int nCount = chain.Count;
            for (int i = 1; i < nCount; i++)
            {
                tempTile = chain[i];
                if (tempTile.m_nCol < nMinCol)
                {
                    nMinCol = tempTile.m_nCol;
                }
                if (tempTile.m_nRow < nMinRow)
                {
                    nMinRow = tempTile.m_nRow;
                }
                if(tempTile.m_nCol > nMaxCol)
                {
                    nMaxCol = tempTile.m_nCol;
                }
                if(tempTile.m_nRow > nMaxRow)
                {
                    nMaxRow = tempTile.m_nRow;
                }
            }
            if (nMaxCol - nMinCol > nMaxRow - nMinRow)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region 处理七消道具
        /// <summary>
        /// Fires the prop that an elem7 chain earned. Every chain tile is first made stable and
        /// marked for removal. A five or a T is then resolved as a two-prop combo between chain[1]
        /// and chain[0], and the T gets a 7x7 blast instead of the 5x5 of a swapped T pair.
        /// checkGrowJam is called with true here, unlike in rewardPropElems and dealMatch3Chain.
        /// </summary>
        public static bool dealElem7Prop(ref List<Tile> chain, enumPROPTYPE enumPropType)
        {
            SodaJamUtil.checkGrowJam(ref chain, true);

            int nCount = chain.Count;
            for (int i = 0; i < nCount; ++i)
            {
                Tile tile = chain[i];
                tile.m_bStableFlag = true;
                tile.m_bMovePropElemComplete = true;
                tile.m_nRemoveType = 0xFFFF;
                SodaUtil.markTileNeedRemove(ref tile);
            }

            Tile firstTile = chain[0];
            Tile tileOnTarget = chain[1];
            if (enumPropType == enumPROPTYPE.PropType_5)
            {
                two5Swap(ref tileOnTarget, ref firstTile);
                return true;
            }
            else if (enumPropType == enumPROPTYPE.PropType_T)
            {
                twoTSwap(ref tileOnTarget, ref firstTile, 7);
                return true;
            }
            else if (enumPropType == enumPROPTYPE.PropType_4V || enumPropType == enumPROPTYPE.PropType_4H)
            {
                // For line props, the orientation is recomputed from the chain's shape, with wider
                // than tall giving 4V. Every chain tile not on a net key is then given that prop
                // type and fired through SodaUtil.useProp. A fish reward takes the same per-tile
                // path unchanged; only PropType_NULL skips it.
                bool bIsHorNeighbors = isHorizontalNeighbors(ref chain);
                if (bIsHorNeighbors)
                {
                    enumPropType = enumPROPTYPE.PropType_4V;
                }
                else
                {
                    enumPropType = enumPROPTYPE.PropType_4H;
                }
            }
            if (enumPropType != enumPROPTYPE.PropType_NULL)
            {
                for (int j = 0; j < nCount; ++j)
                {
                    Tile tempTile = chain[j];
                    int nkey = (int)(TileMap.GetInstance().MapSize.x * tempTile.m_nRow + tempTile.m_nCol);
                    bool bIsNetKey = SodaUtil.isNetTileKey(nkey);
                    if (bIsNetKey)
                    {
                        continue;
                    }
                    tempTile.m_enumPropType = enumPropType;
                    SodaUtil.useProp(tempTile);
                }
            }
            return true;
        }
        #endregion

        #region 奖励道具处理
        /// <summary>
        /// Entry point for every rewarded shape. All chain tiles are made unstable and given
        /// removal type 31. m_bMovePropElemComplete is cleared on each, so CheckAutoMatch skips
        /// them while they collapse. A chain whose first tile is tagged "elem7" hands the reward to
        /// dealElem7Prop, at once for a cascade or after Config.SWAPTIME for a player swap. Any
        /// other chain runs the jam-fish and rainbow-cake checks and then the collapse.
        /// </summary>
        public static void rewardPropElems(ref List<Tile> chain, bool bAutoMatch, int nPropIndex)
        {
            TileMap.GetInstance().m_fStableTime = 0f;
            bool bIsProp7 = false;
            string firstTileTag = chain[0].m_strTag;
            if (firstTileTag == "elem7")
            {
                bIsProp7 = true;
            }
            for (int i = 0; i < chain.Count; i++)
            {
                chain[i].m_bStableFlag = false;
                chain[i].m_bMovePropElemComplete = false;
                chain[i].m_nRemoveType = 31;
            }
            SodaJamUtil.checkGrowJam(ref chain);

            if (bIsProp7)
            {
                enumPROPTYPE rewardPropType = chain[nPropIndex].m_enumRewardPropType;
                if (bAutoMatch)
                {
                    dealElem7Prop(ref chain, rewardPropType);
                }
                else
                {            
                    TileMap.GetInstance().delayDealElem7Prop(ref chain, rewardPropType, Config.SWAPTIME);
                }
            }
            else
            {
                SodaJamUtil.checkJamFish(ref chain);
                SodaRainbowCakeUtil.checkRainbowCake(ref chain);
                dealRewardPropElemComb(bAutoMatch, ref chain, nPropIndex);
            }
        }

        /// <summary>
        /// Shows a flash on every non-null tile, each removed after 1 s, with the item sound after
        /// 0.2 s, and then collapses the chain. In a player swap, the flash for index 0 is placed
        /// at its grid cell rather than on the object, whose swap tween is still running.
        /// </summary>
        public static void dealRewardPropElemComb(bool bAutoMatch, ref List<Tile> chain, int nPropIndex)
        {
            /** 1．播放发光效果 **/
            TileMap.GetInstance().delayPlayCreateItemSound(0.2f);
            for (int i = 0; i < chain.Count; i++)
            {
                if (chain[i] == null)
                {
                    continue;
                }
                ParticleEffectObj effectObj = null;
                if (!bAutoMatch && i == 0)
                {
                    int nGridRow = chain[0].m_nRow;
                    int nGridCol = chain[0].m_nCol;
                    Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(nGridCol, nGridRow));
                    effectObj = ParticleEffectObj.CreateAndShow(pos, enumParticleEffectType.EnumPSEffectType_FLASHBG);
                }
                else
                {
                    effectObj = ParticleEffectObj.CreateAndShow(chain[i], enumParticleEffectType.EnumPSEffectType_FLASHBG);
                }
                effectObj.delayRemoveEffect(1f);
            }
            removePropElemComb(bAutoMatch, chain, nPropIndex);
        }
        /**
         * 收缩消除道具元素 达到中心道具点后消除
         * */
        public static void removePropElemComb(bool bAutoMatch, List<Tile> chain, int nPropIndex)
        {
            // Collapses the chain into chain[nPropIndex]. Bottle tiles, tiles under a net or
            // netTerrain tile, and tiles already carrying a prop are removed where they stand.
            // Every other tile slides to the target in 0.25 s and is marked for removal by
            // setMovePropElemComplete on arrival. A player swap aims at the target's grid cell; a
            // cascade aims at its current transform.
            TileLayer netLayer = SodaUtil.getLayerByName("net");
            TileLayer netTerrainLayer = SodaUtil.getLayerByName("netTerrain");
            Tile tileTarget = chain[nPropIndex];
            // A null target leaves no collapse point, so every non-null tile of the chain is
            // marked for removal on the spot.
            if (tileTarget == null)
            {
                CookieLog.Log("tileTarget = chain[0] ===== null");
                for (int i = 0; i < chain.Count; i++)
                {
                    Tile chainItem = chain[i];
                    if (chainItem == null)
                    {
                        CookieLog.Log("-----if(chainItem == null)------");
                        continue;
                    }
                    chainItem.m_bPlayDelElemEffect = false;
                    chainItem.m_bMovePropElemComplete = true;
                    chainItem.m_bStableFlag = true;
                    SodaUtil.markTileNeedRemove(ref chainItem);
                }                
            }
            tileTarget.m_bMovePropElemComplete = true;
            Vector3 targetPos = tileTarget.transform.position;
            if (!bAutoMatch)
            {
                int targetRow = tileTarget.m_nRow;
                int targetCol = tileTarget.m_nCol;
                Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(targetCol, targetRow));
                targetPos = new Vector3(pos.x, pos.y, 0f);
            }
            float moveDelay = 0.25f;
            for (int i = 0; i < chain.Count; i++)
            {
                if (i == nPropIndex)
                {
                    continue;
                }

                Tile elemTile = chain[i];
                if (elemTile == null)
                {
                    CookieLog.Log("-----if(chainItem == null)------ ??");
                    continue;
                }
                int row = elemTile.m_nRow;
                int col = elemTile.m_nCol;
                int nkey = (int)(TileMap.GetInstance().MapSize.x * row + col);
                Tile netTile = netLayer.Tiles[nkey];
                Tile netTerrainTile = netTerrainLayer.Tiles[nkey];
                bool bIsBottleElem = elemTile.isBottleElem();
                if (bIsBottleElem || netTile != null || netTerrainTile != null || elemTile.m_enumPropType != enumPROPTYPE.PropType_NULL)
                {
                    elemTile.m_bEnableDelScale = true;
                    elemTile.m_bMovePropElemComplete = true;
		            elemTile.m_bStableFlag = true;
                    SodaUtil.markTileNeedRemove(ref elemTile);
                    continue;
                }

                LTDescr ltMoveTile = LeanTween.move(elemTile.gameObject, targetPos, moveDelay);
                ltMoveTile.setOnComplete(setMovePropElemComplete).setOnCompleteParam(elemTile.gameObject);
            }
            // The target itself is marked for removal at once, with its move flagged complete and
            // with the delete effect and delete scaling switched off.
            Tile rewardTile = chain[nPropIndex];
            rewardTile.m_bPlayDelElemEffect = false;
            rewardTile.m_bEnableDelScale = false;

            rewardTile.m_bStableFlag = true;
            rewardTile.m_bMovePropElemComplete = true;
            SodaUtil.markTileNeedRemove(ref rewardTile);
        }

        /// <summary>
        /// Completion callback for the collapse tweens. LeanTween passes the moved GameObject;
        /// anything that is not a GameObject or has no Tile component is ignored.
        /// </summary>
        public static void setMovePropElemComplete(object obj)
        {
            GameObject targetGo = obj as GameObject;
            if (targetGo == null)
            {
                return;
            }
            Tile tTarget = targetGo.GetComponent(typeof(Tile)) as Tile;
            if (tTarget == null)
            {
                return;
            }
            tTarget.m_bPlayDelElemEffect = false;

            tTarget.m_bMovePropElemComplete = true;
            tTarget.m_bStableFlag = true;

            SodaUtil.markTileNeedRemove(ref tTarget);
        }
        #endregion

        #region 鱼和其他道具交换
        /**
         * 鱼和其他道具交换
         * **/
        public static void useFishAndPropSwap(ref Tile srcTile, ref Tile desTile)
        {
            // Both props slide to their midpoint in 0.25 s. Only the src tween carries the
            // completion callback, so the combo fires once. The Tile[] passed as parameter is read
            // back as object[], which C# array covariance allows.
            Vector3 srcTilePos = srcTile.gameObject.transform.position;
            Vector3 desTilePos = desTile.gameObject.transform.position;
            Vector3 centerPos = (srcTilePos + desTilePos) / 2f;
            srcTile.m_bStableFlag = false;
            desTile.m_bStableFlag = false;
            LTDescr ltMoveSrcTile = LeanTween.move(srcTile.gameObject, centerPos, 0.25f);
            LTDescr ltMoveDesTile = LeanTween.move(desTile.gameObject, centerPos, 0.25f);
            Tile[] tileArr = new Tile[] { srcTile, desTile };
            ltMoveSrcTile.setOnComplete(setFishAndPropSwapComplete).setOnCompleteParam(tileArr);
        }

        public static void setFishAndPropSwapComplete(object obj)
        {
            // Restores both stable flags before anything else, then stops if either tile is gone.
            object[] objArr = obj as object[];
            Tile tile1 = objArr[0] as Tile;
            Tile tile2 = objArr[1] as Tile;
            if (tile1 != null)
            {
                tile1.m_bStableFlag = true;
            }
            if (tile2 != null)
            {
                tile2.m_bStableFlag = true;
            }
            if (tile1 == null || tile2 == null)
            {
                return;
            }
            bool bIsSrcJam = SodaJamUtil.isJamGridByTile(tile1);
            bool bIsDesJam = SodaJamUtil.isJamGridByTile(tile2);
            // If either tile is on a jam grid, both are flagged to grow jam and to carry a jam
            // bee. The fish handlers read these flags when picking a target, dressing the flying
            // effect and spreading jam where the fish lands.
            if (bIsSrcJam || bIsDesJam)
            {
                tile1.m_bNeedGrowJam = true;
                tile2.m_bNeedGrowJam = true;
                tile1.m_bJamBeeFlag = true;
                tile2.m_bJamBeeFlag = true;
            }
            string srcTag = tile1.gameObject.tag;
            string desTag = tile2.gameObject.tag;

            // A fish tag contains none of "_T", "_4H" or "_4V", so for a fish paired with a single
            // line or T prop exactly one of these three handlers runs.
            if (srcTag.Contains("_T") || desTag.Contains("_T"))
            {
                fishAndTSwap(ref tile1, ref tile2);
            }
            if (srcTag.Contains("_4H") || desTag.Contains("_4H"))
            {
                fishAnd4HSwap(ref tile1, ref tile2);
            }
            if (srcTag.Contains("_4V") || desTag.Contains("_4V"))
            {
                fishAnd4VSwap(ref tile1, ref tile2);
            }
            bool bIsSwap2Fish = false;
            if (srcTag.Contains("_fish") && desTag.Contains("_fish"))
            {
                tile1.m_bSwap2FishFlag = true;
                tile2.m_bSwap2FishFlag = true;
                twoFishSwap(ref tile1, ref tile2);
                bIsSwap2Fish = true;
            }
            // Every pair except two fish is marked for removal here. Two fish are instead fired,
            // together with a third, through twoFishSwap.
            if (!bIsSwap2Fish)
            {
                SodaUtil.markTileNeedRemove(ref tile1);
                SodaUtil.markTileNeedRemove(ref tile2);
            }
        }

        /// <summary>
        /// Creates a third fish from the des tile's tag, clears its grid-element flag and places it
        /// half a unit along x and y from the des cell's grid position. A create-prop effect plays
        /// at the pair's midpoint, jam bee flags are copied to all three when either tile is on
        /// jam, and all three fish are fired with useFish.
        /// </summary>
        public static void twoFishSwap(ref Tile srcTile, ref Tile desTile)
        {
            string desTag = desTile.tag;
            Tile freeTile = SodaUtil.getTileByTag(desTag);
            freeTile.m_bGridElemFlag = false;
            Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(desTile.m_nCol, desTile.m_nRow));
            freeTile.gameObject.transform.position = new Vector3(pos.x + 0.5f, pos.y + 0.5f, 0f);
            Vector3 srcTilePos = srcTile.gameObject.transform.position;
            Vector3 desTilePos = desTile.gameObject.transform.position;
            Vector3 centerPos = (srcTilePos + desTilePos) / 2f;
            Vector2 targetPos = new Vector2(centerPos.x, centerPos.y);
            SodaUtil.useEffect(targetPos, enumParticleEffectType.EnumPSEffectType_CreateProp);
            bool bIsSrcJam = SodaJamUtil.isJamGridByTile(srcTile);
            bool bIsDesJam = SodaJamUtil.isJamGridByTile(desTile);
            if (bIsSrcJam || bIsDesJam)
            {
                srcTile.m_bJamBeeFlag = true;
                desTile.m_bJamBeeFlag = true;
                freeTile.m_bJamBeeFlag = true;
            }
            SodaUtil.useFish(srcTile);
            SodaUtil.useFish(desTile);
            SodaUtil.useFish(freeTile);
        }

        /// <summary>
        /// Flies a T-charged fish toward a target chosen by fishSelectRandomTile, which also writes
        /// the target's world position. The fish starts from the src tile unless the des tag
        /// contains "_fish". m_bUseFishPropTime stays set until setUseFishTComplete clears it. The
        /// flight time comes from the distance, and the target marker and the flying effect are
        /// removed after that same time, as the fish arrives.
        /// </summary>
        public static void fishAndTSwap(ref Tile srcTile, ref Tile desTile)
        {
            TileMap.GetInstance().m_bUseFishPropTime = true;
            Tile propTile = srcTile;
            bool bSrcProp = true;

            string srcTag = srcTile.gameObject.tag;
            string desTag = desTile.gameObject.tag;
            if (desTag.Contains("_fish"))
            {
                bSrcProp = false;
                propTile = desTile;
            }
            TileMap.GetInstance().m_bGridStableFlag = false;
            Vector3 fishTargetPos = new Vector3(0f, 0f, 0f);
            // The third argument is true unless the fish carries a jam bee. A TILE_NULL result
            // means no target was found, and the method logs and returns.
            enumTILETYPE fishTargetTileType = SodaUtil.fishSelectRandomTile(ref propTile, ref fishTargetPos, !propTile.m_bJamBeeFlag);

            if (fishTargetTileType == enumTILETYPE.TILE_NULL)
            {
               CookieLog.Log("---- useFishT --fishTarget==null?--error!----");
               return;
            }
            Vector3 srcPos = propTile.transform.position;
            float distance = Vector3.Distance(srcPos, fishTargetPos);
            float effectMoveTime = SodaUtil.getFishFlyTime(distance);
            ParticleEffectObj effectObjSel = ParticleEffectObj.CreateAndShow((Vector2)fishTargetPos, enumParticleEffectType.EnumPSEffectType_FishSel); /** 目标效果 **/
            effectObjSel.delayRemoveEffect(effectMoveTime);

            ParticleEffectObj effectFish = ParticleEffectObj.CreateAndShow(propTile, enumParticleEffectType.EnumPSEffectType_FISHFLY_T); 
            GameObject fishGo = effectFish.getEffectGO();
            effectFish.delayRemoveEffect(effectMoveTime);

            if (propTile.m_bJamBeeFlag == true)
            {
               SodaJamUtil.addBeeJamToTile(effectFish);
            }
            LTBezierPath aBezierPath = SodaUtil.getFishFlyPath(srcPos, fishTargetPos);
            LTDescr ltMove = LeanTween.move(fishGo, aBezierPath.pts, effectMoveTime).setOrientToPath2d(true);
            // FISHTARGETINFO carries the landing position and whether the fish's tile was flagged
            // to grow jam. It is wrapped in object[] as the LeanTween completion parameter.
            FISHTARGETINFO fishTargetPosInfo = new FISHTARGETINFO();
            fishTargetPosInfo.pos = fishTargetPos;
            fishTargetPosInfo.bJamFish = propTile.m_bNeedGrowJam;
            object[] ltArgs = { fishTargetPosInfo };
            ltMove.setOnComplete(setUseFishTComplete).setOnCompleteParam(ltArgs);
        }

        /// <summary>
        /// Runs when the T-fish lands. The world position is turned back into a grid cell, its
        /// fish-target mark is cleared with resetFishTargetGrid, and a 3x3 blast is applied around
        /// it, clipped to the sub-board. Example: a landing on a corner cell of the sub-board hits
        /// only four cells.
        /// </summary>
        public static void setUseFishTComplete(object obj)
        {
            AudioManager.instance.PlayBombSound();
            object[] objArr = obj as object[];
            FISHTARGETINFO fish = objArr[0] as FISHTARGETINFO;
            Vector2 vRowCol = SodaUtil.TransformPositionToGridIndex(fish.pos);
            int nRow = (int)vRowCol.y;
            int nCol = (int)vRowCol.x;
            int nkey = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol);
            SodaUtil.resetFishTargetGrid(nkey);
            bool bIsJamKey = SodaJamUtil.isJamGrid(nkey);
            Vector2 pos = new Vector2(fish.pos.x, fish.pos.y);
                    

            SodaUtil.useEffect(pos, enumParticleEffectType.EnumPSEffectType_BOMBT1); /** 鱼爆炸效果 **/
            TileLayer elemBaseLayer = SodaUtil.getLayerByName("elem");
            int kStartCol = TileMap.GetInstance().getSubBoardStartX();
            int kStartRow = TileMap.GetInstance().getSubBoardStartY();
            int kEndCol = TileMap.GetInstance().getSubBoardEndX();
            int kEndRow = TileMap.GetInstance().getSubBoardEndY();
            for (int i = -1; i <= 1; i++)
            {
                int row = nRow + i;
                if (row < kStartRow || row > kEndRow - 1)
                {
                    continue;
                }
                for (int j = -1; j <= 1; j++)
                {
                    int col = nCol + j;
                    if (col < kStartCol || col > kEndCol - 1)
                    {
                        continue;
                    }
                    int nCellKey = (int)(TileMap.GetInstance().MapSize.x * row + col);
                    Tile em = elemBaseLayer.Tiles[nCellKey];
                    if (em != null)
                    {
                        // PropType_2T cells are skipped entirely, with no jam growth and no
                        // removal. A plain element gets removal type 3 before useRemovePropInKey,
                        // while a prop tile keeps its own type.
                        if (em.m_enumPropType == enumPROPTYPE.PropType_2T)
                        {
                            continue;
                        }
                        else if (em.m_enumPropType == enumPROPTYPE.PropType_NULL)
                        {
                            em.m_nRemoveType = 3;
                        }
                    }
                    // Jam spreads to every blasted cell if the fish came from a jam-flagged tile
                    // or if the landing cell itself is a jam grid.
                    if ( fish.bJamFish || bIsJamKey)
                    { 
                        SodaJamUtil.delayGrowJam(nCellKey, 0.1f);
                    }
                    SodaUtil.useRemovePropInKey(nCellKey, true);
                }
            }
            // Clearing m_bUseFishPropTime and resetting m_fStableTime ends the fish phase that
            // fishAndTSwap began.
            TileMap.GetInstance().m_bUseFishPropTime = false;
            TileMap.GetInstance().m_fStableTime = 0f;
        }

        /**
         * 鱼和 4V  交换
         * **/
        public static void fishAnd4VSwap(ref Tile srcTile, ref Tile desTile)
        {
            // Same flight setup as fishAndTSwap, but with the line-fish effect and
            // setUseFishVComplete on arrival.
            TileMap.GetInstance().m_bUseFishPropTime = true;
            Tile propTile = srcTile;
            bool bSrcProp = true;

            string srcTag = srcTile.gameObject.tag;
            string desTag = desTile.gameObject.tag;
            if (desTag.Contains("_fish"))
            {
                bSrcProp = false;
                propTile = desTile;
            }
            TileMap.GetInstance().m_bGridStableFlag = false;
            Vector3 fishTargetPos = new Vector3(0f, 0f, 0f);
            enumTILETYPE fishTargetTileType = SodaUtil.fishSelectRandomTile(ref propTile, ref fishTargetPos, !propTile.m_bJamBeeFlag);

            if (fishTargetTileType == enumTILETYPE.TILE_NULL)
            {
                CookieLog.Log("---- useFish4V --fishTarget==null?--error!----");
                return;
            }
            Vector3 srcPos = propTile.transform.position;
            float distance = Vector3.Distance(srcPos, fishTargetPos);
            float effectMoveTime = SodaUtil.getFishFlyTime(distance);
            ParticleEffectObj effectObjSel = ParticleEffectObj.CreateAndShow((Vector2)fishTargetPos, enumParticleEffectType.EnumPSEffectType_FishSel); /** 目标效果 **/
            effectObjSel.delayRemoveEffect(effectMoveTime);

            ParticleEffectObj effectFish = ParticleEffectObj.CreateAndShow(propTile, enumParticleEffectType.EnumPSEffectType_FISHFLY_HV);
            GameObject fishGo = effectFish.getEffectGO();
            effectFish.delayRemoveEffect(effectMoveTime);
            if (propTile.m_bJamBeeFlag == true)
            {
                SodaJamUtil.addBeeJamToTile(effectFish);
            } 
            LTBezierPath aBezierPath = SodaUtil.getFishFlyPath(srcPos, fishTargetPos);
            LTDescr ltMove = LeanTween.move(fishGo, aBezierPath.pts, effectMoveTime).setOrientToPath2d(true);
            FISHTARGETINFO fishTargetPosInfo = new FISHTARGETINFO();
            fishTargetPosInfo.pos = fishTargetPos;
            fishTargetPosInfo.bJamFish = propTile.m_bNeedGrowJam;
            object[] ltArgs = { fishTargetPosInfo };
            ltMove.setOnComplete(setUseFishVComplete).setOnCompleteParam(ltArgs);
        }

        /// <summary>
        /// Clears the whole column through the landing cell, after clamping the grid index. The
        /// first walk goes from the landing row toward decreasing rows and includes that row. The
        /// second starts one row past it, so the landing cell is hit only once.
        /// </summary>
        public static void setUseFishVComplete(object obj)
        {
            AudioManager.instance.PlayLineBlastSound();
            object[] objArr = obj as object[];
            FISHTARGETINFO fish = objArr[0] as FISHTARGETINFO;
            Vector2 vRowCol = SodaUtil.TransformPositionToGridIndex(fish.pos);
            vRowCol = SodaUtil.ClampGridIndex(vRowCol);
            int nRow = (int)vRowCol.y;
            int nCol = (int)vRowCol.x;
            Vector2 pos = new Vector2(fish.pos.x, fish.pos.y);
            SodaUtil.useEffect(pos, enumParticleEffectType.EnumPSEffectType_EFFECT4V);
            int nkey = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol);
            SodaUtil.resetFishTargetGrid(nkey); /** 清除鱼的随机颜色的boolean数组中对应标记 **/ 
            bool bIsJamKey = SodaJamUtil.isJamGrid(nkey);
            TileLayer elemBaseLayer = SodaUtil.getLayerByName("elem");
            int kStartCol = TileMap.GetInstance().getSubBoardStartX();
            int kStartRow = TileMap.GetInstance().getSubBoardStartY();
            int kEndCol = TileMap.GetInstance().getSubBoardEndX();
            int kEndRow = TileMap.GetInstance().getSubBoardEndY();

            for (int i = nRow; i >= kStartRow; i--)
            {
                int nCellKey = (int)(TileMap.GetInstance().MapSize.x * i + nCol);
                // A no-net pretzel cell is still processed and then ends the walk in that
                // direction, so the line stops at it. A PropType_2T cell is passed over with
                // continue, so the line carries on beyond it.
                bool bIsPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nCellKey);
                Tile em = elemBaseLayer.Tiles[nCellKey];
                if (em != null)
                {
                    if (em.m_enumPropType == enumPROPTYPE.PropType_2T)
                    {
                        continue;
                    }
                    else if (em.m_enumPropType == enumPROPTYPE.PropType_NULL)
                    {
                        em.m_nRemoveType = 3;
                    }
                }
                if (fish.bJamFish || bIsJamKey)
                {
                    SodaJamUtil.delayGrowJam(nCellKey, 0.1f);
                }
                SodaUtil.useRemovePropInKey(nCellKey, false);
                if (bIsPretzelKey)
                {
                    break;
                }
            }
            for (int t = nRow + 1; t < kEndRow; t++)
            {
                int nCellKey = (int)(TileMap.GetInstance().MapSize.x * t + nCol);
                bool bIsPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nCellKey);
                Tile em = elemBaseLayer.Tiles[nCellKey];
                if (em != null)
                {
                    if (em.m_enumPropType == enumPROPTYPE.PropType_2T)
                    {
                        continue;
                    }
                    else if (em.m_enumPropType == enumPROPTYPE.PropType_NULL)
                    {
                        em.m_nRemoveType = 3;
                    }
                }
                if (fish.bJamFish || bIsJamKey)
                {
                    SodaJamUtil.delayGrowJam(nCellKey, 0.1f);
                }
                SodaUtil.useRemovePropInKey(nCellKey, false);
                if (bIsPretzelKey)
                {
                    break;
                }
            }
            TileMap.GetInstance().m_bUseFishPropTime = false;
            TileMap.GetInstance().m_fStableTime = 0f;
        }

        /**
         * 鱼和 4H交换
         * **/
        public static void fishAnd4HSwap(ref Tile srcTile, ref Tile desTile)
        {
            // Same flight as fishAnd4VSwap, but with setUseFishHComplete on arrival.
            TileMap.GetInstance().m_bUseFishPropTime = true;
            Tile propTile = srcTile;
            bool bSrcProp = true;

            string srcTag = srcTile.gameObject.tag;
            string desTag = desTile.gameObject.tag;
            if (desTag.Contains("_fish"))
            {
                bSrcProp = false;
                propTile = desTile;
            }
            TileMap.GetInstance().m_bGridStableFlag = false;
            Vector3 fishTargetPos = new Vector3(0f, 0f, 0f);
            enumTILETYPE fishTargetTileType = SodaUtil.fishSelectRandomTile(ref propTile, ref fishTargetPos, !propTile.m_bJamBeeFlag);

            if (fishTargetTileType == enumTILETYPE.TILE_NULL)
            {
                CookieLog.Log("---- useFish4H --fishTarget==null?--error!----");
                return;
            }
            Vector3 srcPos = propTile.transform.position;
            float distance = Vector3.Distance(srcPos, fishTargetPos);
            float effectMoveTime = SodaUtil.getFishFlyTime(distance);
            ParticleEffectObj effectObjSel = ParticleEffectObj.CreateAndShow((Vector2)fishTargetPos, enumParticleEffectType.EnumPSEffectType_FishSel);
            effectObjSel.delayRemoveEffect(effectMoveTime);
            ParticleEffectObj effectFish = ParticleEffectObj.CreateAndShow(propTile, enumParticleEffectType.EnumPSEffectType_FISHFLY_HV);
            GameObject fishGo = effectFish.getEffectGO();
            effectFish.delayRemoveEffect(effectMoveTime);
            if (propTile.m_bJamBeeFlag == true)
            {
                SodaJamUtil.addBeeJamToTile(effectFish);
            } 
            LTBezierPath aBezierPath = SodaUtil.getFishFlyPath(srcPos, fishTargetPos);
            LTDescr ltMove = LeanTween.move(fishGo, aBezierPath.pts, effectMoveTime).setOrientToPath2d(true);
            FISHTARGETINFO fishTargetPosInfo = new FISHTARGETINFO();
            fishTargetPosInfo.pos = fishTargetPos;
            fishTargetPosInfo.bJamFish = propTile.m_bNeedGrowJam;
            object[] ltArgs = { fishTargetPosInfo };
            ltMove.setOnComplete(setUseFishHComplete).setOnCompleteParam(ltArgs);
        }

        /// <summary>
        /// Row counterpart of setUseFishVComplete. It walks from the landing column, inclusive,
        /// toward decreasing columns, then from the next column toward increasing ones, with the
        /// same 2T, pretzel and jam rules. Unlike the column version, it does not clamp the grid
        /// index.
        /// </summary>
        public static void setUseFishHComplete(object obj)
        {
            AudioManager.instance.PlayLineBlastSound();
            object[] objArr = obj as object[];
            FISHTARGETINFO fish = objArr[0] as FISHTARGETINFO;
            Vector2 vRowCol = SodaUtil.TransformPositionToGridIndex(fish.pos);
            int nRow = (int)vRowCol.y;
            int nCol = (int)vRowCol.x;
            Vector2 pos = new Vector2(fish.pos.x, fish.pos.y);
            SodaUtil.useEffect(pos, enumParticleEffectType.EnumPSEffectType_EFFECT4H);
            int nkey = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol);
            SodaUtil.resetFishTargetGrid(nkey);
            bool bIsJamKey = SodaJamUtil.isJamGrid(nkey);
            TileLayer elemBaseLayer = SodaUtil.getLayerByName("elem");
            int kStartCol = TileMap.GetInstance().getSubBoardStartX();
            int kStartRow = TileMap.GetInstance().getSubBoardStartY();
            int kEndCol = TileMap.GetInstance().getSubBoardEndX();
            int kEndRow = TileMap.GetInstance().getSubBoardEndY();

            for (int i = nCol; i >= kStartCol; i--)
            {
                int nCellKey = (int)(TileMap.GetInstance().MapSize.x * nRow + i);
                bool bIsPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nCellKey);
                Tile em = elemBaseLayer.Tiles[nCellKey];
                if (em != null)
                {
                    if (em.m_enumPropType == enumPROPTYPE.PropType_2T)
                    {
                        continue;
                    }
                    else if (em.m_enumPropType == enumPROPTYPE.PropType_NULL)
                    {
                        em.m_nRemoveType = 3;
                    }
                }
                if (fish.bJamFish || bIsJamKey)
                {
                    SodaJamUtil.delayGrowJam(nCellKey, 0.1f);
                }
                SodaUtil.useRemovePropInKey(nCellKey, false);
                if (bIsPretzelKey)
                {
                    break;
                }
            }
            for (int t = nCol + 1; t < kEndCol; t++)
            {
                int nCellKey = (int)(TileMap.GetInstance().MapSize.x * nRow + t);
                bool bIsPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nCellKey);
                Tile em = elemBaseLayer.Tiles[nCellKey];
                if (em != null)
                {
                    if (em.m_enumPropType == enumPROPTYPE.PropType_2T)
                    {
                        continue;
                    }
                    else if (em.m_enumPropType == enumPROPTYPE.PropType_NULL)
                    {
                        em.m_nRemoveType = 3;
                    }
                }
                if (fish.bJamFish || bIsJamKey)
                {
                    SodaJamUtil.delayGrowJam(nCellKey, 0.1f);
                }
                SodaUtil.useRemovePropInKey(nCellKey, false);
                if (bIsPretzelKey)
                {
                    break;
                }
            }
            TileMap.GetInstance().m_bUseFishPropTime = false;
            TileMap.GetInstance().m_fStableTime = 0f;
        }
        #endregion

        #region 道具和道具交换
        /// <summary>
        /// Puts the tile whose m_strTag is exactly "elem_5" first, because useProp5AndOtherPropSwap
        /// takes the five as its first argument.
        /// </summary>
        public static void fishAnd5Swap(ref Tile srcTile, ref Tile desTile)
        {
            if (srcTile.m_strTag == "elem_5")
            {
                useProp5AndOtherPropSwap(ref srcTile, ref desTile);
            }
            else
            {
                useProp5AndOtherPropSwap(ref desTile, ref srcTile);
            }
        }

        /// <summary>
        /// Unlike the other combos, the two line props trade places over 0.25 s instead of meeting
        /// in the middle. Only the src tween fires setSwap4HVComplete, which receives both tiles.
        /// </summary>
        public static void swap4HV(ref Tile srcTile, ref Tile desTile)
        {
            Vector3 srcTilePos = srcTile.gameObject.transform.position;
            Vector3 desTilePos = desTile.gameObject.transform.position;
            Vector3 centerPos = (srcTilePos + desTilePos) / 2f;
            srcTile.m_bStableFlag = false;
            desTile.m_bStableFlag = false;
            LTDescr ltMoveSrcTile = LeanTween.move(srcTile.gameObject, desTilePos, 0.25f);
            LTDescr ltMoveDesTile = LeanTween.move(desTile.gameObject, srcTilePos, 0.25f); /** 位置互换 **/
            Tile[] tileArr = new Tile[] { srcTile, desTile };
            ltMoveSrcTile.setOnComplete(setSwap4HVComplete).setOnCompleteParam(tileArr);
        }

        public static void setSwap4HVComplete(object obj)
        {
            object[] objArr = obj as object[];
            Tile tile1 = objArr[0] as Tile;
            Tile tile2 = objArr[1] as Tile;
            if (tile1 != null)
            {
                tile1.m_bStableFlag = true;
            }
            if (tile2 != null)
            {
                tile2.m_bStableFlag = true;
            }
            if (tile1 != null && tile2 != null)
            {
                swap4Vand4H(ref tile1, ref tile2);
            }
        }

        /// <summary>
        /// Cross blast centered on desTile's row and column. Four walks run outward to the
        /// sub-board edge, and the center cell is handled once, by the first walk. A
        /// dealNeedRemoveElem result of 2 stops a walk; any other result lets it continue. Both
        /// prop objects are removed through TileMap.removeTile at the end.
        /// </summary>
        private static void swap4Vand4H(ref Tile srcTile, ref Tile desTile)
        {
            AudioManager.instance.PlayCrossLineBlastSound();
            SodaUtil.useEffect(srcTile, enumParticleEffectType.EnumPSEffectType_EFFECT4HV);
            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;

            int tRow = desTile.m_nRow;
            int tCol = desTile.m_nCol;
            int nkey = (int)(TileMap.GetInstance().MapSize.x * tRow + tCol);
            SodaJamUtil.checkJamGridProp4Vand4H(nkey);

            int kStartCol = TileMap.GetInstance().getSubBoardStartX();
            int kStartRow = TileMap.GetInstance().getSubBoardStartY();
            int kEndCol = TileMap.GetInstance().getSubBoardEndX();
            int kEndRow = TileMap.GetInstance().getSubBoardEndY();
            for (int i = tRow; i >= kStartRow; i--)
            {
                int nCellKey = (int)(TileMap.GetInstance().MapSize.x * i + tCol);
                int nResult = SodaUtil.dealNeedRemoveElem(nCellKey);
                if (nResult == 1)
                {
                    continue;
                }
                if (nResult == 2)
                {
                    break;
                }
            }
            for (int j = tRow + 1; j < kEndRow; j++)
            {
                int nCellKey = (int)(TileMap.GetInstance().MapSize.x * j + tCol);
                int nResult = SodaUtil.dealNeedRemoveElem(nCellKey);
                if (nResult == 1)
                {
                    continue;
                }
                if (nResult == 2)
                {
                    break;
                }
            }
            for (int k = tCol - 1; k >= kStartCol; k--)
            {
                int nCellKey = (int)(TileMap.GetInstance().MapSize.x * tRow + k);
                int nResult = SodaUtil.dealNeedRemoveElem(nCellKey);
                if (nResult == 1)
                {
                    continue;
                }
                if (nResult == 2)
                {
                    break;
                }
            }
            for (int k = tCol + 1; k < kEndCol; k++)
            {
                int nCellKey = (int)(TileMap.GetInstance().MapSize.x * tRow + k);
                int nResult = SodaUtil.dealNeedRemoveElem(nCellKey);
                if (nResult == 1)
                {
                    continue;
                }
                if (nResult == 2)
                {
                    break;
                }
            }
            TileMap.GetInstance().removeTile(srcTile.gameObject);
            TileMap.GetInstance().removeTile(desTile.gameObject);
        }

        /// <summary>
        /// Two vertical lines, or two horizontal ones, give the same cross as a mixed pair.
        /// </summary>
        private static void two4VSwap(ref Tile srcTile, ref Tile desTile)
        {
            swap4HV(ref srcTile, ref desTile);
        }

        private static void two4HSwap(ref Tile srcTile, ref Tile desTile)
        {
            swap4HV(ref srcTile, ref desTile);
        }

        /// <summary>
        /// Three-wide cross centered on desTile and clipped to the sub-board. It covers the full
        /// columns centerCol-1 to centerCol+1 and the full rows centerRow-1 to centerRow+1. The row
        /// walks skip the center column, so six cells of the 3x3 block around the center lie on
        /// both a column and a row and are processed twice.
        /// </summary>
        public static void swap4VandT(ref Tile srcTile, ref Tile desTile)
        {
            AudioManager.instance.PlayCrossLineBlastSound();
            int col = desTile.m_nCol;
            int row = desTile.m_nRow;
            Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(col, row));
            SodaUtil.useEffect(pos, enumParticleEffectType.EnumPSEffectType_EFFECT4HV_T);
            int nkey = (int)(TileMap.GetInstance().MapSize.x * row + col);
            SodaJamUtil.checkJamGridProp4HVandT(nkey);

            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            TileLayer elemBaseLayer = SodaUtil.getLayerByName("elem");
            TileLayer trans = SodaUtil.getLayerByName("trans");
            int centerRow = desTile.m_nRow;
            int centerCol = desTile.m_nCol;
            int startCol = TileMap.GetInstance().getSubBoardStartX();
            int startRow = TileMap.GetInstance().getSubBoardStartY();
            int endCol = TileMap.GetInstance().getSubBoardEndX();
            int endRow = TileMap.GetInstance().getSubBoardEndY();
            for (int i = -1; i <= 1; i++)
            {
                int nCol = centerCol + i;
                if (nCol < startCol || nCol > endCol - 1){
                    continue;
                }
                for (int j = centerRow; j >= startRow; j--)
                {
                    int nCellKey = (int)(TileMap.GetInstance().MapSize.x * j + nCol);
                    bool bIsPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nCellKey);
                    Tile em = elemBaseLayer.Tiles[nCellKey];
                    Tile transTile = trans.Tiles[nCellKey];
                    // A cell under a trans tile keeps its removal type. Every cell is still passed
                    // to useRemovePropInKey, and a no-net pretzel ends the walk in that direction.
                    if (em != null && transTile == null)
                    {
                        em.m_nRemoveType = 3;
                    }
                    SodaUtil.useRemovePropInKey(nCellKey, true);
                    if (bIsPretzelKey)
                    {
                        break;
                    }
                }
                for (int j = centerRow + 1; j < endRow; j++)
                {
                    int nCellKey = (int)(TileMap.GetInstance().MapSize.x * j + nCol);
                    bool bIsPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nCellKey);
                    Tile em = elemBaseLayer.Tiles[nCellKey];
                    Tile transTile = trans.Tiles[nCellKey];
                    if (em != null && transTile == null)
                    {
                        em.m_nRemoveType = 3;
                    }
                    SodaUtil.useRemovePropInKey(nCellKey, true);
                    if (bIsPretzelKey)
                    {
                        break;
                    }
                }
            }
            
            for (int i = -1; i <= 1; i++)
            {
                int nRow = centerRow + i;
                if (nRow < startRow || nRow > endRow - 1)
                {
                    continue;
                }
                for (int k = centerCol - 1; k >= startCol; k--)
                {
                    int nCellKey = (int)(TileMap.GetInstance().MapSize.x * nRow + k);
                    bool bIsPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nCellKey);
                    Tile em = elemBaseLayer.Tiles[nCellKey];
                    Tile transTile = trans.Tiles[nCellKey];
                    if (em != null && transTile == null)
                    {
                        em.m_nRemoveType = 3;
                    }
                    SodaUtil.useRemovePropInKey(nCellKey, true);
                    if (bIsPretzelKey)
                    {
                        break;
                    }
                }
                for (int k = centerCol + 1; k < endCol; k++)
                {
                    int nCellKey = (int)(TileMap.GetInstance().MapSize.x * nRow + k);
                    bool bIsPretzelKey = SodaPretzelUtil.isNoNetPretzelKey(nCellKey);
                    Tile em = elemBaseLayer.Tiles[nCellKey];
                    Tile transTile = trans.Tiles[nCellKey];
                    if (em != null && transTile == null)
                    {
                        em.m_nRemoveType = 3;
                    }
                    SodaUtil.useRemovePropInKey(nCellKey, true);
                    if (bIsPretzelKey)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Both tiles meet at their midpoint in 0.25 s. Only the src tween triggers
        /// set4HVAndTSwapComplete, which restores both stable flags and runs swap4VandT centered on
        /// the second tile.
        /// </summary>
        public static void use4HVAndTSwap(ref Tile srcTile, ref Tile desTile)
        {
            Vector3 srcTilePos = srcTile.gameObject.transform.position;
            Vector3 desTilePos = desTile.gameObject.transform.position;
            Vector3 centerPos = (srcTilePos + desTilePos) / 2f;
            srcTile.m_bStableFlag = false;
            desTile.m_bStableFlag = false;
            LTDescr ltMoveSrcTile = LeanTween.move(srcTile.gameObject, centerPos, 0.25f);
            LTDescr ltMoveDesTile = LeanTween.move(desTile.gameObject, centerPos, 0.25f);
            Tile[] objTile = new Tile[] { srcTile, desTile };
            ltMoveSrcTile.setOnComplete(set4HVAndTSwapComplete).setOnCompleteParam(objTile);
        }

        public static void set4HVAndTSwapComplete(object obj)
        {
            object[] objArr = obj as object[];
            Tile tile1 = objArr[0] as Tile;
            Tile tile2 = objArr[1] as Tile;
            if (tile1 != null)
            {
                tile1.m_bStableFlag = true;
            }
            if (tile2 != null)
            {
                tile2.m_bStableFlag = true;
            }
            if (tile1 != null && tile2 != null)
            {
                swap4VandT(ref tile1, ref tile2);
            }
        }

        public static void swap4HandT(ref Tile srcTile, ref Tile desTile)
        {
            swap4VandT(ref srcTile, ref desTile);
        }

        /// <summary>
        /// Same midpoint tween as use4HVAndTSwap. The completion plays the bomb sound even when a
        /// tile is gone, and runs the 5x5 twoTSwap only when both tiles remain.
        /// </summary>
        public static void useTwoBombTSwap(ref Tile srcTile, ref Tile desTile)
        {
            Vector3 srcTilePos = srcTile.gameObject.transform.position;
            Vector3 desTilePos = desTile.gameObject.transform.position;
            Vector3 centerPos = (srcTilePos + desTilePos) / 2f;
            srcTile.m_bStableFlag = false;
            desTile.m_bStableFlag = false;
            LTDescr ltMoveSrcTile = LeanTween.move(srcTile.gameObject, centerPos, 0.25f);
            LTDescr ltMoveDesTile = LeanTween.move(desTile.gameObject, centerPos, 0.25f);
            Tile[] objTile = new Tile[] { srcTile, desTile };
            ltMoveSrcTile.setOnComplete(setTwoBombTSwapComplete).setOnCompleteParam(objTile);
        }

        public static void setTwoBombTSwapComplete(object obj)
        {
            object[] objArr = obj as object[];
            Tile tile1 = objArr[0] as Tile;
            Tile tile2 = objArr[1] as Tile;
            if (tile1 != null)
            {
                tile1.m_bStableFlag = true;
            }
            if (tile2 != null)
            {
                tile2.m_bStableFlag = true;
            }
            AudioManager.instance.PlayColorBombSound();
            if (tile1 != null && tile2 != null)
            {
                twoTSwap(ref tile1, ref tile2);
            }
        }

        public static void twoTSwap(ref Tile srcTile, ref Tile desTile)
        {
            twoTSwap(ref srcTile, ref desTile, 5);
        }
        /**
         * 交换道具-大小转换
         * **/
        public static void twoTSwap(ref Tile srcTile, ref Tile desTile, int nBombRange)
        {
            // Blasts a square of side nBombRange around desTile, which keeps a T type and the
            // two-bomb flag while the src tile loses its prop. nHalfRange is (nBombRange - 1) / 2,
            // so 5 gives 2 (a 5x5 block) and 7 gives 3 (a 7x7 block). An even range rounds down,
            // so 4 also gives a 3x3 block.
            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            desTile.m_enumPropType = enumPROPTYPE.PropType_T;
            desTile.m_bSwap2BombFlag = true; 
            SodaUtil.useEffect(desTile, enumParticleEffectType.EnumPSEffectType_EFFECT_SUPERBOMB);
            TileLayer elemBaseLayer = SodaUtil.getLayerByName("elem");
            int kStartCol = TileMap.GetInstance().getSubBoardStartX();
            int kStartRow = TileMap.GetInstance().getSubBoardStartY();
            int kEndCol = TileMap.GetInstance().getSubBoardEndX();
            int kEndRow = TileMap.GetInstance().getSubBoardEndY();
            int nkey = (int)(TileMap.GetInstance().MapSize.x * desTile.m_nRow + desTile.m_nCol);
            // The jam check receives the same range as the blast, keyed on the des cell.
            SodaJamUtil.checkJamGridPropT(nkey, nBombRange);
            int nHalfRange = (nBombRange - 1) / 2;
            for (int i = -nHalfRange; i <= nHalfRange; i++)
            {
                int row = desTile.m_nRow + i;
                if (row < kStartRow || row > kEndRow - 1)
                {
                    continue;
                }
                for (int j = -nHalfRange; j <= nHalfRange; j++)
                {
                    int col = desTile.m_nCol + j;
                    if (col < kStartCol || col > kEndCol - 1)
                    {
                        continue;
                    }
                    int nCellKey = (int)(TileMap.GetInstance().MapSize.x * row + col);
                    Tile em = elemBaseLayer.Tiles[nCellKey];
                    // Cells for which checkNeedRemoveUFOprop holds are left out, as are
                    // PropType_2T cells. Any other element gets removal type 3 before
                    // useRemovePropInKey, and empty cells are still passed on to it.
                    bool bIsNeedRemove = SodaUtil.checkNeedRemoveUFOprop(em);
                    if (bIsNeedRemove)
                    {
                        continue;
                    }

                    if (em != null)
                    {
                        if (em.m_enumPropType == enumPROPTYPE.PropType_2T)
                        {
                            continue;
                        }
                        em.m_nRemoveType = 3;
                    }
                    SodaUtil.useRemovePropInKey(nCellKey, true);
                }
            }
        }

        /// <summary>
        /// The 4H, 4V and T variants all end in useProp5AndOtherPropSwap, with the tile tagged
        /// exactly "elem_5" first.
        /// </summary>
        public static void swap4Hand5(ref Tile srcTile, ref Tile desTile)
        {
            swap4Vand5(ref srcTile, ref desTile);
        }

        public static void swap4Vand5(ref Tile srcTile, ref Tile desTile)
        {
            if (srcTile.m_strTag == "elem_5")
            {
                useProp5AndOtherPropSwap(ref srcTile, ref desTile);
            }
            else
            {
                useProp5AndOtherPropSwap(ref desTile, ref srcTile);
            }
        }

        public static void swapTand5(ref Tile srcTile, ref Tile desTile)
        {
            if (srcTile.m_strTag == "elem_5")
            {
                useProp5AndOtherPropSwap(ref srcTile, ref desTile);
            }
            else
            {
                useProp5AndOtherPropSwap(ref desTile, ref srcTile);
            }
        }

        /// <summary>
        /// Two fives: both tiles lose their type and are marked for removal, and ring clearing
        /// around the des cell starts at radius 1 after 0.7 s. handleCircleRemoveElem ends by
        /// calling handleProp55Timer with the next radius, the same call made here, so the rings
        /// expand one step at a time.
        /// </summary>
        public static void two5Swap(ref Tile srcTile, ref Tile desTile)
        {
            TileMap.GetInstance().delayPlayTwoUFOBlastSound(0.7f);
            SodaUtil.useEffect(desTile, enumParticleEffectType.EnumPSEffectType_EFFECTSWAPTWO5);
            srcTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            desTile.m_enumPropType = enumPROPTYPE.PropType_NULL;
            SodaUtil.markTileNeedRemove(ref srcTile);
            SodaUtil.markTileNeedRemove(ref desTile);
            int srcNKey = (int)(TileMap.GetInstance().MapSize.x * srcTile.m_nRow + srcTile.m_nCol);
            int desNKey = (int)(TileMap.GetInstance().MapSize.x * desTile.m_nRow + desTile.m_nCol);
            bool bIsSrcJam = SodaJamUtil.isCanInfectJamGrid(srcNKey);
            bool bIsDesJam = SodaJamUtil.isCanInfectJamGrid(desNKey);
            // isCanInfectJamGrid decides jam here. When only one side qualifies, jam grows onto
            // the other after 0.15 s. m_bSwapJamProp5 then makes every ring grow jam wherever
            // isCanGrowJam allows; it is cleared when the rings stop.
            if (bIsSrcJam || bIsDesJam)
            {
                if (!bIsSrcJam && bIsDesJam)
                {                   
                    SodaJamUtil.delayGrowJam(srcNKey, 0.15f);
                }
                if (bIsSrcJam && !bIsDesJam)
                {
                    SodaJamUtil.delayGrowJam(desNKey, 0.15f);
                }
                TileMap.GetInstance().m_bSwapJamProp5 = true;
            }
            TileMap.GetInstance().m_bTwoProp5Time = true;
            int nRadius = 1;
            TileMap.GetInstance().handleProp55Timer(0.7f, nRadius, desTile.m_nCol, desTile.m_nRow);
        }

        /** 环形消除通用方法 **/
        public static void handleCircleRemoveElem(int nRadius, int x0, int y0)
        {
            // Clears one ring: only the cells whose row or column distance from (x0, y0) is
            // exactly nRadius, clipped to the sub-board. Radius 1 gives the 8 cells around the
            // center, and radius 2 the 16 cells around those.
            TileLayer elemBaseLayer = SodaUtil.getLayerByName("elem");
            TileLayer coc = SodaUtil.getLayerByName("coc");
            TileLayer ice = SodaUtil.getLayerByName("ice");
            TileLayer net = SodaUtil.getLayerByName("net");
            TileLayer trans = SodaUtil.getLayerByName("trans");
            TileLayer cookie = SodaUtil.getLayerByName("cookie");
            TileLayer netTerrain = SodaUtil.getLayerByName("netTerrain");

            int kStartCol = TileMap.GetInstance().getSubBoardStartX();
            int kStartRow = TileMap.GetInstance().getSubBoardStartY();
            int kEndCol = TileMap.GetInstance().getSubBoardEndX();
            int kEndRow = TileMap.GetInstance().getSubBoardEndY();
            for (int i = y0 - nRadius; i <= y0 + nRadius; i++)
            {
                for (int j = x0 - nRadius; j <= x0 + nRadius; j++)
                {
                    bool bVSideReach = (Math.Abs(j - x0) == nRadius);
                    bool bHSideReach = (Math.Abs(i - y0) == nRadius);
                    if (!bVSideReach && !bHSideReach){
                        continue;
                    }
                    if (j < kStartCol){
                        continue;
                    }
                    if (j > kEndCol - 1){
                        continue;
                    }
                    if (i < kStartRow){
                        continue;
                    }
                    if (i > kEndRow - 1){
                        continue;
                    }
                    int nkey = (int)(TileMap.GetInstance().MapSize.x * i + j);
                    bool bSwapJam = TileMap.GetInstance().m_bSwapJamProp5;
                    bool bCanGrowJam = SodaJamUtil.isCanGrowJam(nkey);
                    if (bSwapJam == true && bCanGrowJam)
                    {
                        SodaJamUtil.delayGrowJam(nkey, 0);
                    }
                    // In each cell only the topmost blocker is hit, checked in the order
                    // netTerrain, net, trans, cookie, coc, and the cell ends there. With no
                    // blocker, the element loses its prop and reward types and is marked for
                    // removal. Ice in the cell is removed as well, unless the element is a
                    // pretzel.
                    Tile tNetTerrain = netTerrain.Tiles[nkey];
                    if (tNetTerrain != null)
                    {
                        SodaUtil.markTileNeedRemove(ref tNetTerrain);
                        continue;
                    }
                    Tile tNet = net.Tiles[nkey];
                    if (tNet != null)
                    {
                        SodaUtil.markTileNeedRemove(ref tNet);
                        continue;
                    }
                    Tile tTrans = trans.Tiles[nkey];
                    if (tTrans != null)
                    {
                        SodaUtil.markTileNeedRemove(ref tTrans);
                        continue;
                    }
                    Tile tCookie = cookie.Tiles[nkey];
                    if (tCookie != null)
                    {
                        SodaUtil.markTileNeedRemove(ref tCookie);
                        continue;
                    }
                    Tile tCoc = coc.Tiles[nkey];
                    if (tCoc != null)
                    {
                        SodaUtil.markTileNeedRemove(ref tCoc);
                        continue;
                    }
                    Tile tElem = elemBaseLayer.Tiles[nkey];
                    if (tElem != null)
                    {
                        tElem.m_enumPropType = enumPROPTYPE.PropType_NULL;
                        tElem.m_enumRewardPropType = enumPROPTYPE.PropType_NULL;
                        SodaUtil.markTileNeedRemove(ref tElem);
                        if (tElem.m_strTag == "pretzel")
                        {
                            continue; 
                        }
                    }
                    Tile tIce = ice.Tiles[nkey];
                    if (tIce != null)
                    {
                        SodaUtil.markTileNeedRemove(ref tIce);
                    }
                }
            }
            // nMaxMove is the largest distance from the center to any sub-board bound. Example:
            // with column start 0, column end 9 and x0 = 3, kEndCol - x0 gives 6 and x0 -
            // kStartCol gives 3, so the columns alone allow radius 6.
            ++nRadius;
            int nMaxMove = kEndCol - x0;
            if (nMaxMove < x0 - kStartCol)
            {
                nMaxMove = x0 - kStartCol;
            }
            if (nMaxMove < kEndRow - y0)
            {
                nMaxMove = kEndRow - y0;
            }
            if (nMaxMove < y0 - kStartRow)
            {
                nMaxMove = y0 - kStartRow;
            }
            // Once the next radius passes that distance, no further ring is scheduled and both
            // two-five flags are cleared.
            if (nRadius > nMaxMove)
            {
                TileMap.GetInstance().m_bTwoProp5Time = false;
                TileMap.GetInstance().m_bSwapJamProp5 = false;
                return;
            }
            
            // Each ring comes sooner than the last, after 0.3 - 0.025 * radius seconds. Radius 2
            // waits 0.25 s, and radius 12 or more waits 0.
            float extraDelay = 0.3f - 25E-3f * nRadius;
            extraDelay = extraDelay < 0 ? 0 : extraDelay;
            TileMap.GetInstance().handleProp55Timer(extraDelay, nRadius, x0, y0);
        }
        #endregion

        #region 方块交换复原
        /// <summary>
        /// Looks for a usable move and returns it through tile1 and tile2. Movable props are tried
        /// first against each neighbour that isCanMoveProp accepts. Then fives are tried against
        /// any neighbour that is a base element, and last every droppable tile is tried through
        /// match3Enable. Board scans go column by column.
        /// </summary>
        public static bool isMatch3Enable(out Tile tile1, out Tile tile2, bool bShuffle)
        {
            tile1 = null;
            tile2 = null;
            bool bIsValid = false;
            TileLayer elemLayer = SodaUtil.getLayerByName("elem");

            int nStartX = TileMap.GetInstance().getSubBoardStartX();
            int nStartY = TileMap.GetInstance().getSubBoardStartY();
            int nEndX = TileMap.GetInstance().getSubBoardEndX();
            int nEndY = TileMap.GetInstance().getSubBoardEndY();

            List<Tile> prop5Tiles = new List<Tile>();
            List<Tile> propTiles = new List<Tile>();
            for (int i = nStartX; i < nEndX; i++)
            {
                for (int j = nStartY; j < nEndY; j++)
                {
                    int nkey = (int)(TileMap.GetInstance().MapSize.x * j + i);
                    Tile curTile = elemLayer.Tiles[nkey];
                    if (curTile == null)
                    {
                        continue;
                    }                    
                    bool bCanMove = curTile.isCanMove();
                    if (!bCanMove)
                    {
                        continue;
                    }
                    if (curTile.m_enumPropType != enumPROPTYPE.PropType_NULL)
                    {
                        propTiles.Add(curTile);
                    }
                    if (curTile.m_enumPropType == enumPROPTYPE.PropType_5)
                    {
                        prop5Tiles.Add(curTile);
                    }
                }
            }
            // propTiles also contains the fives, so a five can be returned by this first loop
            // before the five-only loop runs.
            foreach (Tile curTile in propTiles)
            {
                int nRow = curTile.m_nRow;
                int nCol = curTile.m_nCol;
                int[] keyArr = new int[] { -1, -1, -1, -1 };
                if (nCol > nStartX)
                {
                    keyArr[0] = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol - 1);
                }
                if (nCol < nEndX - 1)
                {
                    keyArr[1] = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol + 1);
                }
                if (nRow > nStartY)
                {
                    keyArr[2] = (int)(TileMap.GetInstance().MapSize.x * (nRow - 1) + nCol);
                }
                if (nRow < nEndY - 1)
                {
                    keyArr[3] = (int)(TileMap.GetInstance().MapSize.x * (nRow + 1) + nCol);
                }
                
                for (int o = 0; o < 4; o++)
                {
                    if (keyArr[o] == -1)
                    {
                        continue;
                    }
                    Tile testTile = elemLayer.Tiles[keyArr[o]];
                    if (testTile == null)
                    {
                        continue;
                    }
                    bool bCanMoveProp = testTile.isCanMoveProp();
                    if (bCanMoveProp)
                    {
                        tile1 = curTile;
                        tile2 = testTile;
                        return true;
                    }
                }
            }
            // This second pass is reached only when no prop found an isCanMoveProp partner. A five
            // then pairs with any neighbour that TileMap.isBaseElem accepts.
            foreach (Tile curTile in prop5Tiles)
            {
                int nRow = curTile.m_nRow;
                int nCol = curTile.m_nCol;
                int[] keyArr = new int[] { -1, -1, -1, -1 };
                if (nCol > nStartX)
                {
                    keyArr[0] = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol - 1);
                }
                if (nCol < nEndX - 1)
                {
                    keyArr[1] = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol + 1);
                }
                if (nRow > nStartY)
                {
                    keyArr[2] = (int)(TileMap.GetInstance().MapSize.x * (nRow - 1) + nCol);
                }
                if (nRow < nEndY - 1)
                {
                    keyArr[3] = (int)(TileMap.GetInstance().MapSize.x * (nRow + 1) + nCol);
                }

                for (int o = 0; o < 4; o++)
                {
                    if (keyArr[o] == -1)
                    {
                        continue;
                    }
                    bool bIsBaseElem = TileMap.GetInstance().isBaseElem(keyArr[o]);
                    if (bIsBaseElem)
                    {
                        tile1 = curTile;
                        tile2 = elemLayer.Tiles[keyArr[o]];
                        return true;
                    }
                }
            }

            // Without bShuffle, the first plain match is returned. With bShuffle, scanning
            // continues until a match involving a bottle is found. Otherwise the first match is
            // restored from the backup, because each later failed call to match3Enable resets
            // tile1 and tile2 to null.
            Tile tileBackup1 = null;
            Tile tileBackup2 = null;
            for (int i = nStartX; i < nEndX; i++)
            {
                for (int j = nStartY; j < nEndY; j++)
                {
                    int nkey = (int)(TileMap.GetInstance().MapSize.x * j + i);
                    Tile curTile = elemLayer.Tiles[nkey];
                    if (curTile == null)
                    {
                        continue;
                    }
                    if (!curTile.canDrop()){
                        continue; 
                    }

                    bool bHasBottle = false;
                    bIsValid = match3Enable(ref curTile, out tile1, out tile2, out bHasBottle);
                    if (bIsValid)
                    {
                        if (tileBackup1 == null)
                        {
                            tileBackup1 = tile1;
                            tileBackup2 = tile2;
                        }

                        if (bHasBottle)
                        {
                            tileBackup1 = tile1;
                            tileBackup2 = tile2;
                            return true;
                        }
                        else
                        {
                            if (!bShuffle)
                            {
                                return true;
                            }
                        }
                    } 
                }
            }
            if (tileBackup1 != null)
            {
                tile1 = tileBackup1;
                tile2 = tileBackup2;
                return true;
            }
            return false;
        }
       /**
        * 找到有消除可能性的方块编号
        **/
        public static bool match3Enable(ref Tile tile0, out Tile tile1, out Tile tile2, out bool bHasBottle)
        {
            // Tries swapping tile0 in memory with each droppable neighbour in the order left,
            // right, row-1, row+1, and measures tile0's runs. When neither run reaches three, it
            // also tests the 2x2 blocks from tileSelect. Each trial is swapped back before its
            // result is checked, so the board is left unchanged. bHasBottle is set when a run of
            // three or more contains a bottle element.
            tile1 = null;
            tile2 = null;
            bHasBottle = false;
            if (tile0 == null)
            {
                return false;
            }
            if (!tile0.canDrop())
            {
                return false;
            }
            int srcRow = tile0.m_nRow;
            int srcCol = tile0.m_nCol;
            Tile[] tileArr = new Tile[4];
            TileLayer elemLayer = SodaUtil.getLayerByName("elem");
            int startX = TileMap.GetInstance().getSubBoardStartX();
            int startY = TileMap.GetInstance().getSubBoardStartY();
            int endX = TileMap.GetInstance().getSubBoardEndX();
            int endY = TileMap.GetInstance().getSubBoardEndY();
            if (srcCol > startX)
            {
                int lNKey = (int)(TileMap.GetInstance().MapSize.x * srcRow + srcCol - 1f);
                tileArr[0] = elemLayer.Tiles[lNKey];
            }
            if (srcCol < endX - 1)
            {
                int rNKey = (int)(TileMap.GetInstance().MapSize.x * srcRow + srcCol + 1f);
                tileArr[1] = elemLayer.Tiles[rNKey];
            }
            if (srcRow > startY)
            {
                int uNKey = (int)(TileMap.GetInstance().MapSize.x * (srcRow - 1) + srcCol);
                tileArr[2] = elemLayer.Tiles[uNKey];
            }
            if (srcRow < endY - 1)
            {
                int dNKey = (int)(TileMap.GetInstance().MapSize.x * (srcRow + 1) + srcCol);
                tileArr[3] = elemLayer.Tiles[dNKey];
            }

            List<Tile> horizontalChain = new List<Tile>();
            List<Tile> verticalChain = new List<Tile>();
            for (int i = 0; i < 4; ++i)
            {
                Tile tileSelect = tileArr[i];
                if (tileSelect == null)
                {
                    continue;
                }
                if (!tileSelect.canDrop())
                {
                    continue;
                }

                SodaUtil.swapTileInMemory(ref tile0, ref tileSelect);
                int horCount = getHorizontalChain(tile0, horizontalChain);
                if (horCount >= 3)
                {
                    bHasBottle = bHasBottle | isChainHasBottle(ref horizontalChain);
                }
                int verCount = getVerticalChain(tile0, verticalChain);
                if (verCount >= 3)
                {
                    bHasBottle = bHasBottle | isChainHasBottle(ref verticalChain);
                }
                bool bFindSquare = false;
                if (horCount < 3 && verCount < 3)                             /** 单独监测2X2矩阵中是否有交换后的匹配 **/
                {
                    List<Tile> square = new List<Tile>();
                    List<Tile> sortTiles = new List<Tile>();
                    bFindSquare = getSquareChain(ref tileSelect, ref square, ref sortTiles);
                }
                SodaUtil.swapTileInMemory(ref tile0, ref tileSelect);

                if (horCount >= 3 || verCount >= 3 || bFindSquare)
                {
                    tile1 = tile0;
                    tile2 = tileSelect;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any tile of the run is a bottle element; an empty run gives false.
        /// </summary>
        private static bool isChainHasBottle(ref List<Tile> chain)
        {
            foreach (Tile item in chain)
            {
                if (item.isBottleElem())
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 自动消除执行
        /// <summary>
        /// Scratch lists reused by CheckAutoMatch for every cell. The shape tests assign their ref
        /// chain argument, so after such a call m_listAutoMatchChain refers to the same list object
        /// as one of the run lists. m_listAutoMatchResChain can likewise be replaced by a list
        /// created inside isCanAutoMatch5, T or 4. Their contents mean something only for the cell
        /// being checked.
        /// </summary>
        private static List<Tile> m_listAutoMatchHorizontalChain = new List<Tile>();
        private static List<Tile> m_listAutoMatchVerticalChain = new List<Tile>();
        private static List<Tile> m_listAutoMatchChain = new List<Tile>();
        private static List<Tile> m_listAutoMatchResChain = new List<Tile>();
        private static List<Tile> m_listAutoMatchSquareChain = new List<Tile>();
        private static List<Tile> m_listAutoMatchSortTiles = new List<Tile>();

        /// <summary>
        /// Scans the sub-board column by column for cascades, skipping empty cells, tiles marked
        /// for removal, tiles still sliding into a collapse and tiles with a pending drop path.
        /// Each remaining tile climbs the shape ladder. For a T, four, square or three, it first
        /// asks whether any tile of that shape has a better shape of its own and rewards that
        /// instead. The reward index is random, and the method returns false on every path.
        /// </summary>
        public static bool CheckAutoMatch()
        {
            TileLayer elemLayer = SodaUtil.getLayerByName("elem"); 
            if (elemLayer == null)
            {
                return false;
            }
            int nStartX = TileMap.GetInstance().getSubBoardStartX();
            int nStartY = TileMap.GetInstance().getSubBoardStartY();
            int nEndX = TileMap.GetInstance().getSubBoardEndX();
            int nEndY = TileMap.GetInstance().getSubBoardEndY();
            for (int i = nStartX; i < nEndX; i++)
            {
                for (int j = nStartY; j < nEndY; j++)
                {
                    int nkey = (int)(TileMap.GetInstance().MapSize.x * j + i);
                    Tile curTile = elemLayer.Tiles[nkey];
                    if (curTile == null)
                    {
                        continue;
                    }
                    int nCount = curTile.m_dropPath.Count;
                    // rewardPropElems clears m_bMovePropElemComplete on every tile of a rewarded
                    // chain. Tiles of that chain that are still sliding are therefore skipped
                    // later in this scan.
                    if (curTile.m_bIsNeedRemove || !curTile.m_bMovePropElemComplete || nCount > 0)
                    {
                        continue;
                    }
                    m_listAutoMatchHorizontalChain.Clear();
                    m_listAutoMatchVerticalChain.Clear();
                    m_listAutoMatchChain.Clear();
                    int nHorNum = getHorizontalChain(curTile, m_listAutoMatchHorizontalChain);
                    int nVerNum = getVerticalChain(curTile, m_listAutoMatchVerticalChain);
                    bool bFind = get5PlusChain(ref m_listAutoMatchHorizontalChain, ref m_listAutoMatchVerticalChain, ref m_listAutoMatchChain);
                    if (bFind)
                    {
                        // getModifyPropTilepos picks a random index whose tile can take the
                        // reward. That index is both where the reward type is written and the
                        // collapse point passed to rewardPropElems.
                        int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchChain);
                        m_listAutoMatchChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                        m_listAutoMatchChain[nPropIndex].m_strSamekindSubTag = string.Empty;
                        rewardPropElems(ref m_listAutoMatchChain, true, nPropIndex);
                        TileMap.GetInstance().m_nAutoMatchNum += 5;
                    }
                    else
                    {
                        bFind = getTChain(ref m_listAutoMatchHorizontalChain, ref m_listAutoMatchVerticalChain, ref m_listAutoMatchChain);
                        if (bFind)
                        {
                            m_listAutoMatchResChain.Clear();
                            bool bFind5 = isCanAutoMatch5(ref m_listAutoMatchChain, ref m_listAutoMatchResChain);
                            if (bFind5)
                            {
                                int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchResChain);
                                m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                m_listAutoMatchResChain[nPropIndex].m_strSamekindSubTag = string.Empty;
                                rewardPropElems(ref m_listAutoMatchResChain, true, nPropIndex);
                                TileMap.GetInstance().m_nAutoMatchNum += 5;
                            }
                            else
                            {
                                int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchChain);
                                m_listAutoMatchChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                                rewardPropElems(ref m_listAutoMatchChain, true, nPropIndex);
                                TileMap.GetInstance().m_nAutoMatchNum += 3;
                            }
                        }
                        else
                        {
                            bFind = get4Chain(ref m_listAutoMatchHorizontalChain, ref m_listAutoMatchVerticalChain, ref m_listAutoMatchChain);
                            if (bFind)
                            {
                                m_listAutoMatchResChain.Clear();
                                bool bFind5 = isCanAutoMatch5(ref m_listAutoMatchChain, ref m_listAutoMatchResChain);
                                if (bFind5) 
                                {
                                    int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchResChain);
                                    m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                    m_listAutoMatchResChain[nPropIndex].m_strSamekindSubTag = string.Empty;
                                    rewardPropElems(ref m_listAutoMatchResChain, true, nPropIndex);
                                    TileMap.GetInstance().m_nAutoMatchNum += 5;
                                }
                                else
                                {                                    
                                    bool bFindT = isCanAutoMatchT(ref m_listAutoMatchChain, ref m_listAutoMatchResChain);
                                    if (bFindT)
                                    {
                                        int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchResChain);
                                        m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                                        rewardPropElems(ref m_listAutoMatchResChain, true, nPropIndex);
                                        TileMap.GetInstance().m_nAutoMatchNum += 3;
                                    }
                                    else
                                    {
                                        int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchChain);
                                        // nHorNum is the horizontal run of the scanned tile, so a
                                        // horizontal four gives 4V, the same rule as swapOperate.
                                        if (nHorNum == 4)
                                        {
                                            m_listAutoMatchChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_4V;
                                        }
                                        else
                                        {
                                            m_listAutoMatchChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_4H;
                                        }
                                        rewardPropElems(ref m_listAutoMatchChain, true, nPropIndex);
                                        TileMap.GetInstance().m_nAutoMatchNum += 2;
                                    }
                                }
                            }
                            else 
                            {
                                m_listAutoMatchSquareChain.Clear();
                                bFind = getSquareChain(ref curTile, ref m_listAutoMatchSquareChain, ref m_listAutoMatchSortTiles);
                                if (bFind)
                                {
                                    m_listAutoMatchResChain.Clear();
                                    bool bFind5 = isCanAutoMatch5(ref m_listAutoMatchSquareChain, ref m_listAutoMatchResChain);
                                    if (bFind5)
                                    {
                                        int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchResChain);
                                        m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                        m_listAutoMatchResChain[nPropIndex].m_strSamekindSubTag = string.Empty;
                                        rewardPropElems(ref m_listAutoMatchResChain, true, nPropIndex);
                                        TileMap.GetInstance().m_nAutoMatchNum += 5;
                                    }
                                    else
                                    {
                                        bool bFindT = isCanAutoMatchT(ref m_listAutoMatchSquareChain, ref m_listAutoMatchResChain);
                                        if (bFindT)
                                        {
                                            int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchResChain);
                                            m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                                            rewardPropElems(ref m_listAutoMatchResChain, true, nPropIndex);
                                            TileMap.GetInstance().m_nAutoMatchNum += 3;
                                        }
                                        else
                                        {
                                            bool bVflag = false;
                                            bool bFind4 = isCanAutoMatch4(ref m_listAutoMatchSquareChain, ref m_listAutoMatchResChain, out bVflag);
                                            if (bFind4)
                                            {
                                                int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchResChain);
                                                if (bVflag)
                                                {
                                                    m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_4V;
                                                }
                                                else
                                                {
                                                    m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_4H;
                                                }
                                                rewardPropElems(ref m_listAutoMatchResChain, true, nPropIndex);
                                                TileMap.GetInstance().m_nAutoMatchNum += 2;
                                            }
                                            else
                                            {
                                                // No better shape exists among the square's tiles,
                                                // so the square itself earns the fish reward.
                                                int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchSquareChain);
                                                m_listAutoMatchSquareChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_FISH;
                                                rewardPropElems(ref m_listAutoMatchSquareChain, true, nPropIndex);
                                                TileMap.GetInstance().m_nAutoMatchNum += 2;
                                            }
                                        }
                                    }
                                   
                                }
                                else
                                {
                                    bool bFind3 = get3Chain(ref m_listAutoMatchHorizontalChain, ref m_listAutoMatchVerticalChain, ref m_listAutoMatchChain);
                                    if (bFind3)
                                    {
                                        m_listAutoMatchResChain.Clear();
                                        bool bFind5 = isCanAutoMatch5(ref m_listAutoMatchChain, ref m_listAutoMatchResChain);
                                        if (bFind5)
                                        {
                                            int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchResChain);
                                            m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_5;
                                            m_listAutoMatchResChain[nPropIndex].m_strSamekindSubTag = string.Empty;
                                            rewardPropElems(ref m_listAutoMatchResChain, true, nPropIndex);
                                            TileMap.GetInstance().m_nAutoMatchNum += 5;
                                        }
                                        else
                                        {
                                            bool bFindT = isCanAutoMatchT(ref m_listAutoMatchChain, ref m_listAutoMatchResChain);
                                            if (bFindT)
                                            {
                                                int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchResChain);
                                                m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_T;
                                                rewardPropElems(ref m_listAutoMatchResChain, true, nPropIndex);
                                                TileMap.GetInstance().m_nAutoMatchNum += 3;
                                            }
                                            else 
                                            {
                                                bool bVflag = false;
                                                bool bFind4 = isCanAutoMatch4(ref m_listAutoMatchChain, ref m_listAutoMatchResChain, out bVflag);
                                                if (bFind4)
                                                {
                                                    int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchResChain);
                                                    if (bVflag == true)
                                                    {
                                                        m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_4V;
                                                    }
                                                    else
                                                    {
                                                        m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_4H;
                                                    }
                                                    rewardPropElems(ref m_listAutoMatchResChain, true, nPropIndex);
                                                    TileMap.GetInstance().m_nAutoMatchNum += 2;
                                                }
                                                else
                                                {
                                                    // Last upgrade for a plain three: if any of its
                                                    // tiles forms a 2x2 block of its own, that block
                                                    // earns a fish instead.
                                                    bool bSquareFind = isCanAutoMatchSquare(ref m_listAutoMatchChain, ref m_listAutoMatchResChain);
                                                    if (bSquareFind)
                                                    {
                                                        int nPropIndex = getModifyPropTilepos(ref m_listAutoMatchResChain);
                                                        m_listAutoMatchResChain[nPropIndex].m_enumRewardPropType = enumPROPTYPE.PropType_FISH;
                                                        rewardPropElems(ref m_listAutoMatchResChain, true, nPropIndex);
                                                        TileMap.GetInstance().m_nAutoMatchNum += 2;
                                                    }
                                                    else
                                                    {
                                                        // The three is removed without a reward only when
                                                        // every upgrade fails.
                                                        dealMatch3Chain(ref m_listAutoMatchChain);
                                                        TileMap.GetInstance().m_nAutoMatchNum += 1;
                                                    }
                                                }                                   
                                            }
                                        }
                                       
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives each tile removal type 31 and marks it for removal, then runs the jam growth,
        /// jam-fish and rainbow-cake checks over the same list.
        /// </summary>
        public static void dealMatch3Chain(ref List<Tile> chain)
        {
            for (int i = 0; i < chain.Count; ++i)
            {
                Tile tile = chain[i];
                tile.m_nRemoveType = 31;
                SodaUtil.markTileNeedRemove(ref tile);
            }
            SodaJamUtil.checkGrowJam(ref chain);
            SodaJamUtil.checkJamFish(ref chain);
            SodaRainbowCakeUtil.checkRainbowCake(ref chain);
        }

        /// <summary>
        /// Draws random indices until one's tile is free of net and netTerrain, holds no prop and
        /// is not a bottle. After 100 draws it stops and returns the last index drawn, which may
        /// not meet those tests. The integer Random.Range excludes its upper bound, so every index
        /// drawn lies within the chain.
        /// </summary>
        public static int getModifyPropTilepos(ref List<Tile> chain)
        {
            int nCount = chain.Count;
            int nIndex = 0;
            TileLayer net = SodaUtil.getLayerByName("net");
            TileLayer netTerrain = SodaUtil.getLayerByName("netTerrain");
            int nLoopLimit = 0;
            do
            {
                nIndex = UnityEngine.Random.Range(0, nCount);
                Tile tempTile = chain[nIndex];
                int nRow = tempTile.m_nRow;
                int nCol = tempTile.m_nCol;
                int nkey = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol);
                Tile tNet = net.Tiles[nkey];
                Tile tNetTerrain = netTerrain.Tiles[nkey];
                if (tNet == null && tNetTerrain == null && tempTile.m_enumPropType == enumPROPTYPE.PropType_NULL && !tempTile.isBottleElem())
                {
                    break;
                }
                ++nLoopLimit;
                if (nLoopLimit >= 100)
                {
                    break;
                }
            }
            while (true);
            return nIndex;
        }

        /// <summary>
        /// Re-measures both runs of each tile in curChain and returns at the first tile whose own
        /// run reaches five and passes isCanReward. resChain is set to that tile's run list, a list
        /// created here, not the caller's list object.
        /// </summary>
        public static bool isCanAutoMatch5(ref List<Tile> curChain, ref List<Tile> resChain)
        {
            List<Tile> horChain = new List<Tile>();
            List<Tile> verChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; ++i)
            {
                Tile tempTile = curChain[i];
                horChain.Clear();
                verChain.Clear();
                int horCount = getHorizontalChain(tempTile, horChain);
                int verCount = getVerticalChain(tempTile, verChain);
                bool bFind = get5PlusChain(ref horChain, ref verChain, ref resChain);
                if (bFind && (resChain.Count >= 5))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same search, but for a T or L through any tile of curChain. resChain becomes that tile's
        /// merged horizontal and vertical cells.
        /// </summary>
        public static bool isCanAutoMatchT(ref List<Tile> curChain, ref List<Tile> resChain)
        {
            List<Tile> horChain = new List<Tile>();
            List<Tile> verChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; ++i)
            {
                Tile tempTile = curChain[i];
                horChain.Clear();
                verChain.Clear();
                int horCount = getHorizontalChain(tempTile, horChain);
                int verCount = getVerticalChain(tempTile, verChain);
                bool bFind = getTChain(ref horChain, ref verChain, ref resChain);
                if (bFind)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same search, but for a straight four. bVflag is true when the four found is horizontal,
        /// which callers turn into a 4V prop.
        /// </summary>
        public static bool isCanAutoMatch4(ref List<Tile> curChain, ref List<Tile> resChain, out bool bVflag)
        {
            List<Tile> horChain = new List<Tile>();
            List<Tile> verChain = new List<Tile>();
            for (int i = 0; i < curChain.Count; ++i)
            {
                Tile tempTile = curChain[i];
                horChain.Clear();
                verChain.Clear();
                int horCount = getHorizontalChain(tempTile, horChain);
                int verCount = getVerticalChain(tempTile, verChain);
                bool bFind = get4Chain(ref horChain, ref verChain, ref resChain);
                if (bFind)
                {
                    if (horCount == 4)
                    {
                        bVflag = true;
                    }
                    else
                    {
                        bVflag = false;
                    }
                    return true;
                }
            }
            bVflag = false;
            return false;
        }

        /// <summary>
        /// Tests the 2x2 blocks around each tile of curChain. Here resChain is filled in place
        /// rather than replaced, and it is cleared before each tile. On failure it therefore holds
        /// only the last tile tried.
        /// </summary>
        public static bool isCanAutoMatchSquare(ref List<Tile> curChain, ref List<Tile> resChain)
        {
            List<Tile> sortTiles = new List<Tile>();
            for (int i = 0; i < curChain.Count; ++i)
            {
                Tile tempTile = curChain[i];
                resChain.Clear();
                bool bFind = getSquareChain(ref tempTile, ref resChain, ref sortTiles);
                if (bFind)
                {                    
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the tile has a straight run of three in either direction or sits in a
        /// same-kind 2x2 block; a null tile gives false. One list is cleared and reused for all
        /// three tests.
        /// </summary>
        public static bool isCanMatch3(Tile tile)
        {
            if (tile == null)
            {
                return false;
            }
            List<Tile> horChain = new List<Tile>();
            int horCount = getHorizontalChain(tile, horChain);
            if (horCount >= 3)
            {
                return true;
            }
            horChain.Clear();
            horCount = getVerticalChain(tile, horChain);
            if (horCount >= 3)
            {
                return true;
            }
            horChain.Clear();
            List<Tile> sortTiles = new List<Tile>();
            bool bFind = getSquareChain(ref tile, ref horChain, ref sortTiles);
            if (bFind)
            {
                return true;
            }
            return false;
        }

        /**
         * 使用Booster3 道具
         * 激活所有命令符
         * **/
        public static bool UseBooster3Fun(Tile desTile)
        {
            // A tile with no prop becomes a five and is fired with SodaUtil.useProp. A prop tile
            // is passed to UseProp5AndOtherPropFun as both the five and the other prop, so its own
            // prop kind is applied to the elements sharing its base tag. A five passed in this way
            // takes the two-fives path. The method returns true in every case.
            enumPROPTYPE propType = desTile.m_enumPropType;
            if (propType == enumPROPTYPE.PropType_NULL)
            {
                desTile.m_enumPropType = enumPROPTYPE.PropType_5;
                SodaUtil.useProp(desTile);
            }
            else
            {
                UseBooster3AndPropFun(desTile);
            }
            return true;
        }

        public static bool UseBooster3AndPropFun(Tile desTile)
        {
            UseProp5AndOtherPropFun(ref desTile, ref desTile);
            return true;
        }
        #endregion

        #region 五消和某一道具交换
        /**
         * 使用道具 5 和 除了5消道具的 其他道具交换
         * **/
        public static void useProp5AndOtherPropSwap(ref Tile srcTile, ref Tile desTile)
        {
            // Both tiles meet at the midpoint in 0.25 s while the electric sound plays. Only the
            // src tween fires setProp5AndOtherPropSwapComplete, which receives both tiles.
            AudioManager.instance.PlayElectricSound();
            srcTile.m_bStableFlag = false;
            Vector3 srcTilePos = srcTile.gameObject.transform.position;
            Vector3 desTilePos = desTile.gameObject.transform.position;
            Vector3 centerPos = (srcTilePos + desTilePos) / 2f;
            srcTile.m_bStableFlag = false;
            desTile.m_bStableFlag = false;
            LTDescr ltMoveSrcTile = LeanTween.move(srcTile.gameObject, centerPos, 0.25f);
            LTDescr ltMoveDesTile = LeanTween.move(desTile.gameObject, centerPos, 0.25f);
            Tile[] tileArr = new Tile[] { srcTile, desTile };
            ltMoveSrcTile.setOnComplete(setProp5AndOtherPropSwapComplete).setOnCompleteParam(tileArr);
        }

        public static void setProp5AndOtherPropSwapComplete(object obj)
        {
            object[] objArr = obj as object[];
            Tile tile1 = objArr[0] as Tile;
            Tile tile2 = objArr[1] as Tile;
            // Only the second tile gets its stable flag back here. The five's flag comes from the
            // delayed reset in UseProp5AndOtherPropFun, or is set directly when both tiles are
            // fives.
            if (tile2 != null)
            {
                tile2.m_bStableFlag = true;
            }
            if (tile1 != null && tile2 != null)
            {
                UseProp5AndOtherPropFun(ref tile1, ref tile2);
            }
        }

        /**
         * 使用道具 5 和 除了5消道具的 其他道具交换 自身的效果
         * **/
        private static void UseProp5AndOtherPropFun(ref Tile Prop5Tile, ref Tile propTile)
        {
            // A second five turns the pair into two5Swap, with the first five's stable flag
            // restored beforehand.
            if (propTile.m_strTag.Contains("_5"))
            {
                Prop5Tile.m_bStableFlag = true;
                two5Swap(ref Prop5Tile, ref propTile);
                return;
            }

            enumParticleEffectType effectType = enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY;
            // The five stays unstable for m_fProp5Time plus 0.2 s, the same span as its scale
            // tween. When that tween ends, removeProp5 takes the five off the board.
            LevelDataMapUtil.instance.m_curTileMap.delaySetElemStableFlag(SodaUtil.m_fProp5Time + 0.2f, Prop5Tile);
            ParticleEffectObj effectObj = ParticleEffectObj.CreateAndShow(Prop5Tile, effectType);
            
            Prop5Tile.m_nRemoveType = 3;
            LTDescr ltLToScale = LeanTween.scale(Prop5Tile.gameObject, new Vector3(1.1f, 1.1f, 1f), SodaUtil.m_fProp5Time + 0.2f);
            ltLToScale.setOnComplete(TileMap.GetInstance().removeProp5).setOnCompleteParam(Prop5Tile.gameObject);

            TileMap.GetInstance().m_bCheckUseProp5 = true;
            string fullPropTag = propTile.m_strTag;
            // The base tag is everything before the first underscore, so "elem1_4H" gives "elem1".
            // That base tag is matched against every element in the scan below.
            int nIndex = propTile.m_strTag.IndexOf('_');
            string baseElemTag = propTile.m_strTag.Substring(0, nIndex);
            TileLayer elemBaseLayer = SodaUtil.getLayerByName("elem");
            TileLayer cookieLayer = SodaUtil.getLayerByName("cookie");
            TileLayer cocLayer = SodaUtil.getLayerByName("coc");
            TileLayer transLayer = SodaUtil.getLayerByName("trans");
            TileLayer net = SodaUtil.getLayerByName("net");
            TileLayer netTerrain = SodaUtil.getLayerByName("netTerrain");

            int kStartCol = TileMap.GetInstance().getSubBoardStartX();
            int kStartRow = TileMap.GetInstance().getSubBoardStartY();
            int kEndCol = TileMap.GetInstance().getSubBoardEndX();
            int kEndRow = TileMap.GetInstance().getSubBoardEndY();
            enumPROPTYPE replacePropType = enumPROPTYPE.PropType_NULL;
            string propTag = propTile.m_strTag;
            // The other prop's kind is read from its tag in the order _fish, _4H, _4V, _T. A fish
            // also sets m_bSwapProp5AndPropFish on TileMap.
            if (propTag.Contains("_fish"))
            {
                TileMap.GetInstance().m_bSwapProp5AndPropFish = true;
                replacePropType = enumPROPTYPE.PropType_FISH;
            }
            else if (propTag.Contains("_4H"))
            {
                replacePropType = enumPROPTYPE.PropType_4H;
            }
            else if (propTag.Contains("_4V"))
            {
                replacePropType = enumPROPTYPE.PropType_4V;
            }
            else if (propTag.Contains("_T"))
            {
                replacePropType = enumPROPTYPE.PropType_T;
            }
            else
            {
                /** do nothing */
            }
            // The other prop is marked for removal before the board scan starts.
            SodaUtil.markTileNeedRemove(ref propTile);
            // Scans the sub-board row by row. Empty cells, tiles already marked for removal and
            // cells under cookie, coc or trans are skipped.
            for (int i = kStartRow; i < kEndRow; i++)
            {
                for (int j = kStartCol; j < kEndCol; j++)
                {
                    int nkey = (int)(TileMap.GetInstance().MapSize.x * i + j);
                    Tile em = elemBaseLayer.Tiles[nkey];
                    if (em == null)
                    {
                        continue;
                    }
                    if (em.m_bIsNeedRemove)
                    {
                        continue;
                    }
                    Tile cookieTile = cookieLayer.Tiles[nkey];
                    if (cookieTile != null)
                    {
                        continue;
                    }
                    Tile cocTile = cocLayer.Tiles[nkey];
                    if (cocTile != null)
                    {
                        continue;
                    }
                    Tile transTile = transLayer.Tiles[nkey];
                    if (transTile != null)
                    {
                        continue;
                    }
                    Tile netTile = net.Tiles[nkey];
                    Tile netTerrainTile = netTerrain.Tiles[nkey];
                    // A plain element with exactly the base tag is replaced by a new prop tile.
                    // For line props the new tile is 4H or 4V with even odds, since
                    // Random.Range(0, 100) below 50 gives 4H; other kinds reuse the full tag.
                    // Tiles whose tag merely contains the base tag are fired with useProp5
                    // instead.
                    if (em.m_strTag == baseElemTag)
                    {
                        Tile tileNewProp = null;
                        if (replacePropType == enumPROPTYPE.PropType_4H || replacePropType == enumPROPTYPE.PropType_4V)
                        {
                            int nPropRandom = UnityEngine.Random.Range(0, 100);
                            if (nPropRandom < 50)
                            {
                                string newPropTag = baseElemTag + "_4H";
                                tileNewProp = SodaUtil.getTileByTag(newPropTag);
                                tileNewProp.m_enumPropType = enumPROPTYPE.PropType_4H;
                            }
                            else
                            {
                                string newPropTag = baseElemTag + "_4V";
                                tileNewProp = SodaUtil.getTileByTag(newPropTag);
                                tileNewProp.m_enumPropType = enumPROPTYPE.PropType_4V;
                            }
                        }
                        else
                        {
                            tileNewProp = SodaUtil.getTileByTag(fullPropTag);

                            tileNewProp.m_enumPropType = replacePropType;
                        }
                        SodaUtil.useProp5ReplaceProp(Prop5Tile, em, tileNewProp); 
                        SodaJamUtil.checkProp5TargetJamEnable(Prop5Tile, propTile, em);
                    }
                    else if (em.m_strTag.Contains(baseElemTag))
                    {                        
                        SodaUtil.useProp5(Prop5Tile, em); 
                        SodaJamUtil.checkProp5TargetJamEnable(Prop5Tile, propTile, em);
                    }
                    else
                    {
                        /** do nothing */
                    } 
                }
            }
        }
        #endregion

        #region 方块上有酒瓶的目标出现点
        /// <summary>
        /// Decides whether a bottle tile drops. A roll between 0.001 and 1 must not exceed the
        /// level's bottle probability, so 0.2 drops on about one roll in five and 0 never drops. A
        /// full soda state also blocks the drop. Returns null when no bottle drops.
        /// </summary>
        public static Tile checkDropBottle()
        {
            int nCurLevelID = RamData.level;
            float fBottleProb = LevelDropParamLoader.getInstance().getBottleProbByLevelID(nCurLevelID);
            float fRandom = UnityEngine.Random.Range(0.001f, 1f);
            if (fRandom > fBottleProb)
            {
                return null;
            }            
            /** 检测1个酒瓶是否已经坠落完，才能坠落下一块 **/
            bool bSodaFull = SodaUtil.isSodaFull();
            if (bSodaFull)
            {
                return null;
            }

            string strDropBottleTag = getDropBottleTag();

            Tile tile = SodaUtil.getTileByTag(strDropBottleTag);
            return tile;
        }

        /// <summary>
        /// Picks a bottle color from cumulative thresholds on a 0 to 10000 scale; the integer
        /// Random.Range excludes 10001. The first of the seven thresholds at or above the roll
        /// selects the tag. Example with thresholds starting 1500, 3000: a roll of 2000 gives index
        /// 1, "elem2_bottle".
        /// </summary>
        public static string getDropBottleTag()
        {
            string[] propBottleElemArr = new string[] { "elem1_bottle", "elem2_bottle", "elem3_bottle", "elem4_bottle", "elem5_bottle", "elem6_bottle", "elem7_bottle" };
            float[] fMiniBottleProbPer = LevelDropParamLoader.getInstance().m_runTimeBaseDropElemProbRange;
            int nRandom = UnityEngine.Random.Range(0, 10000 + 1);
            int nFind = -1;
            for (int i = 0; i < 7; ++i )
            {
                if (nRandom <= fMiniBottleProbPer[i])
                {
                    nFind = i;
                    break;
                }
            }
            string strBottleTag = propBottleElemArr[nFind];
            return strBottleTag;
        }

        /// <summary>
        /// A key counts as water when a "soda" layer exists and holds a tile at that key; a missing
        /// layer gives false.
        /// </summary>
        public static bool isWaterKey(int nkey)
        {
            bool bIsValidate = false;
            TileLayer sodaCookieBgLayer = SodaUtil.getLayerByName("soda");
            if (sodaCookieBgLayer != null)
            {
                Tile sodaBgTile = sodaCookieBgLayer.Tiles[nkey];
                if (sodaBgTile != null)
                {
                    bIsValidate = true;
                }
            }
            return bIsValidate;
        }
        #endregion
    }
}
