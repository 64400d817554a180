/*
 * Runs a multi-level word search: each level's words are hidden in a letter grid, and finding all
 * of them moves on to the next level through a screen fade. Start sets up sounds and the fade
 * screen, then InitWordSearchGame resets the grid, places the words, fills the blanks with random
 * letters and hooks the tile events. OnTileClick follows the word group of the first tile clicked
 * and costs a life for any tile outside it. _canClick blocks input from a level's last word until
 * the fade clears, and after game over.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Games.cap5.cap5game1
{
  public class WordSearchGame : MainGameScript
  {
    [SerializeField] private LifeHUD lifeHUD;
    [SerializeField] private AudioClip clickFXClip;
    [SerializeField] private AudioClip badClickFXClip;
    [SerializeField] private AudioClip wordFoundFXClip;
    [SerializeField] private GameObject starsFX;
    [SerializeField] private GridRep grid;
    [SerializeField] private LevelConfig[] levelConfigs;

    private string[] _words;
    /// <summary>
    /// Index into levelConfigs of the level in play. It is serialized, so play can start at a later
    /// level, and it is raised before the fade, so OnFade finds the finished level at _levelIndex -
    /// 1.
    /// </summary>
    [SerializeField] private int _levelIndex;
    [SerializeField, ReadOnly] private TileGroup _currentTileGroup;
    [SerializeField, ReadOnly] private Tile _currentTile;

    private List<Tile> _clickedTiles = new List<Tile>();
    [SerializeField, ReadOnly] private List<TileGroup> _tileGroups = new List<TileGroup>();

    /// <summary>
    /// False from a level's last word until the fade is invisible again, and after game over. Both
    /// tile handlers ignore input while it is false.
    /// </summary>
    private bool _canClick = true;
    private FadeScreen _fadeScreen;

    /// <summary>
    /// Filler letters for tiles no word uses. Each must be the name of a child under every tile's
    /// ObjectSequence, because FillEmptyTiles looks the child up by that name.
    /// </summary>
    private readonly char[] availableLetters =
    {
      'A', 'Ă', 'Â', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'Î', 'L', 'M', 'N', 'O', 'P', 'R', 'S', 'T', 'Ț', 'U',
      'V', 'Z', 'Ș'
    };

    #region Init

    private void Start()
    {
      InitalizeSoundManager();
      _fadeScreen = FadeScreen.CreateFadeScreen(FadeState.INVISIBLE, "foreground9");
      _fadeScreen.FadeEvent += OnFade;
      InitWordSearchGame();
    }

    #endregion

    #region Sound

    private SoundManager _sManager;
    private SoundClip _clickFXSound;
    private SoundClip _badClickFXSound;
    private SoundClip _wordFoundFXSound;

    void InitalizeSoundManager()
    {
      SoundManager.reset();
      this._sManager = SoundManager.getInstance();
      this._clickFXSound = this._sManager.addSound(clickFXClip, "SFX");
      this._wordFoundFXSound = this._sManager.addSound(wordFoundFXClip, "SFX");
      this._badClickFXSound = this._sManager.addSound(badClickFXClip, "SFX");
    }

    #endregion

    #region Game

    /// <summary>
    /// On VISIBLE the screen is covered, so this hides the finished level's labels, clears every
    /// tile's selected and locked flags, drops the old groups and builds the next level. On
    /// INVISIBLE, clicks are accepted again.
    /// </summary>
    private void OnFade(FadeScreen target, FadeState state)
    {
      if (state == FadeState.VISIBLE)
      {
        foreach (TileWord tileWord in levelConfigs[_levelIndex - 1].tileWords)
        {
          tileWord.gameObject.SetActive(false);
        }

        for (int row = 0; row < grid.Length; row++)
        {
          for (int col = 0; col < grid[row].elements.Length; col++)
          {
            Tile tile = grid[row].elements[col].GetComponent<Tile>();
            tile.IsSelected = false;
            tile.IsLocked = false;
          }
        }

        _tileGroups.Clear();
        starsFX.SetActive(false);
        InitWordSearchGame();
      }
      else if (state == FadeState.INVISIBLE)
      {
        _canClick = true;
      }
    }

    /// <summary>
    /// Order matters. RemoveTileEvents puts every tile back at index 0, which CanPlaceWord treats
    /// as free, and FillEmptyTiles fills only the tiles still at 0 after placement. Removing the
    /// handlers before adding them keeps a tile from calling OnTileClick twice after a level
    /// change.
    /// </summary>
    private void InitWordSearchGame()
    {
      _words = levelConfigs[_levelIndex].words;

      foreach (TileWord tileWord in levelConfigs[_levelIndex].tileWords)
      {
        tileWord.gameObject.SetActive(true);
      }

      RemoveTileEvents();
      PlaceWordsInGrid();
      FillEmptyTiles();
      AddTileEvents();
      InitTileLetters();
    }

    /// <summary>
    /// Hides each label through TileWord.SetActive; CheckWord shows it again once its word is
    /// found.
    /// </summary>
    private void InitTileLetters()
    {
      foreach (var tileWord in levelConfigs[_levelIndex].tileWords)
      {
        tileWord.SetActive(false);
      }
    }

    private void RemoveTileEvents()
    {
      for (int row = 0; row < grid.Length; row++)
      {
        for (int col = 0; col < grid[row].elements.Length; col++)
        {
          var t = grid[row].elements[col].GetComponent<Tile>();
          t.OnTileSelect -= OnTileClick;
          t.OnTileDeselect -= OnTileDeselect;
          t.tileSequence.setCurrentChildIndex(0);
          t.GetComponent<SpriteRenderer>().color = Color.white;
        }
      }
    }

    private void AddTileEvents()
    {
      for (int row = 0; row < grid.Length; row++)
      {
        for (int col = 0; col < grid[row].elements.Length; col++)
        {
          var t = grid[row].elements[col].GetComponent<Tile>();
          t.OnTileSelect += OnTileClick;
          t.OnTileDeselect += OnTileDeselect;
        }
      }
    }

    void OnTileDeselect(Tile tile, string tileLetter)
    {
      if (!_canClick) return;
      _clickedTiles.Remove(tile);
    }

    /// <summary>
    /// The first click fixes _currentTileGroup, and each later click must land in that same group.
    /// A tile outside every group, or in another group, unlocks the tiles involved after 0.15 s and
    /// costs a life. The word counts as found once every tile of the group is selected, in any
    /// order.
    /// </summary>
    void OnTileClick(Tile tile, string tileLetter)
    {
      if (!_canClick) return;
      _clickFXSound.Play();
      if (_currentTile == null)
      {
        _currentTile = tile;
        _currentTileGroup = GetTileGroup(tile);
        if (_currentTileGroup == null)
        {
          Debug.Log("Clicked tile is not in any group");
          _currentTile = null;
          _currentTileGroup = null;
          StartCoroutine(ResetTileCoroutine(tile));
          TakeLife();
          return;
        }
      }
      else
      {
        var clickedTileGroup = GetTileGroup(tile);

        if (clickedTileGroup == null)
        {
          Debug.Log("Clicked tile is not in any group");
          StartCoroutine(ResetTileCoroutine(tile));
          StartCoroutine(ResetTileGroupCoroutine(_currentTileGroup));
          _currentTile = null;
          _currentTileGroup = null;
          TakeLife();
          return;
        }

        if (_currentTileGroup != clickedTileGroup)
        {
          StartCoroutine(ResetTileCoroutine(tile));
          StartCoroutine(ResetTileGroupCoroutine(_currentTileGroup));
          _currentTile = null;
          _currentTileGroup = null;
          _clickedTiles.Clear();
          Debug.Log("Clicked on another group");
          TakeLife();
          return;
        }

        bool allSelected = true;
        foreach (var t in clickedTileGroup.tiles)
        {
          if (!t.IsSelected)
          {
            allSelected = false;
            break;
          }
        }

        if (allSelected)
        {
          _wordFoundFXSound.Play();
          foreach (var t in clickedTileGroup.tiles)
          {
            t.Lock();
          }

          CheckWord(_currentTileGroup.tileWord);
          _currentTileGroup = null;
          _currentTile = null;
          _clickedTiles.Clear();
          Debug.Log("All selected");
          // The level ends only when every TileWord configured for it reports IsFound.
          var tileWords = levelConfigs[_levelIndex].tileWords;
          bool allFound = true;
          foreach (var word in tileWords)
          {
            if (!word.IsFound)
            {
              allFound = false;
              break;
            }
          }

          if (allFound)
          {
            Debug.Log("All words found");
            _wordFoundFXSound.Play();
            _canClick = false;
            // The index is raised now, and OnLevelFinsihed decides 2 s later between the next
            // level and the end of the game.
            _levelIndex++;
            starsFX.SetActive(true);
            Invoke(nameof(OnLevelFinsihed), 2);
          }
        }
      }
    }

    /// <summary>
    /// Removes one life. At zero or fewer lives left, input stops and the game ends with STATE_BAD.
    /// </summary>
    private void TakeLife()
    {
      _badClickFXSound.Play();
      var life = lifeHUD.decreaseLifes();
      if (life <= 0)
      {
        // end game
        Debug.Log("Game over");
        _canClick = false;
        die(MainGameState.STATE_BAD);
      }
    }

    /// <summary>
    /// With 3 configs, finishing index 2 raises _levelIndex to 3, which equals the length, so every
    /// tile is locked and the game ends with STATE_GOOD. Otherwise FadeInOut raises the VISIBLE
    /// event, and OnFade uses it to load the next level.
    /// </summary>
    private void OnLevelFinsihed()
    {
      if (_levelIndex >= levelConfigs.Length)
      {
        Debug.Log("All levels completed");
        Debug.Log("Game completed");

        // lock all tiles
        for (int row = 0; row < grid.Length; row++)
        {
          for (int col = 0; col < grid[row].elements.Length; col++)
          {
            grid[row].elements[col].GetComponent<Tile>().IsLocked = true;
          }
        }

        die(MainGameState.STATE_GOOD);
        return;
      }

      _fadeScreen.FadeInOut(0.7f, 0.5f);
    }

    #endregion

    #region WordManipulation

    private IEnumerator ResetTileGroupCoroutine(TileGroup tileGroup)
    {
      yield return new WaitForSeconds(0.15f);
      foreach (var tile in tileGroup.tiles)
      {
        tile.Unlock();
      }
    }

    private IEnumerator ResetTileCoroutine(Tile tile)
    {
      yield return new WaitForSeconds(0.15f);
      tile.Unlock();
    }

    /// <summary>
    /// Returns null for a filler tile, which OnTileClick treats as a miss. Placed words never share
    /// a tile, so at most one group can match.
    /// </summary>
    TileGroup GetTileGroup(Tile tile)
    {
      foreach (var tileGroup in _tileGroups)
      {
        if (tileGroup.tiles.Contains(tile))
        {
          return tileGroup;
        }
      }

      return null;
    }

    /// <summary>
    /// On a match, this locks the tiles in _clickedTiles and shows the TileWord whose upper-cased
    /// Word equals the word, so the listed words must be upper case to find their label.
    /// </summary>
    void CheckWord(string currentWord)
    {
      foreach (var word in _words)
      {
        if (word == currentWord)
        {
          Debug.Log("Found word: " + currentWord);
          foreach (var t in _clickedTiles)
          {
            t.Lock();
          }

          TileWord tileWord = levelConfigs[_levelIndex].tileWords.FirstOrDefault(t => t.Word.ToUpper() == currentWord);
          tileWord.SetActive(true);
          break;
        }
      }
    }

    TileWord GetTileWord(string word)
    {
      foreach (TileWord tileWord in levelConfigs[_levelIndex].tileWords)
      {
        if (tileWord.Word == word)
        {
          return tileWord;
        }
      }

      return null;
    }

    /// <summary>
    /// GridPoint x is the row and y is the column, as FillEmptyTiles builds GridPoint(row, col).
    /// </summary>
    enum WordDirection
    {
      Horizontal,
      Vertical,
      DiagonalDownRight,
      DiagonalUpRight
    }

    void PlaceWordsInGrid()
    {
      foreach (var word in _words)
      {
        bool placed = false;

        for (int attempt = 0; attempt < 100; attempt++)
        {
          // Random.Range with int arguments excludes its upper bound, so only Horizontal or
          // Vertical is drawn here.
          WordDirection selectedDirection = (WordDirection)(Random.Range(0, 2));
          Debug.Log("Word direction: " + selectedDirection);
          // A word gets up to 100 random starts; when it fits nowhere, the grid is cleared and
          // every word is placed again.
          GridPoint randomStartPoint = grid.getRandomPoint();

          if (CanPlaceWord(word, randomStartPoint, selectedDirection))
          {
            PlaceWord(word, randomStartPoint, selectedDirection);
            placed = true;
            break;
          }
        }

        if (!placed)
        {
          Debug.LogWarning("Could not place the word: " + word);
          // A word left out would keep its level from ever being finished. RemoveTileEvents
          // sets every tile back to index 0 (empty).
          RemoveTileEvents();
          _tileGroups.Clear();
          PlaceWordsInGrid();
          return;
        }
      }
    }

    /// <summary>
    /// Checks the bounds, then requires every cell on the path to be at index 0, so words never
    /// cross, even on a shared letter; a null child is not counted as occupied. A 5-letter
    /// horizontal word at column 4 of a 7-column grid fails, since 4 + 5 &gt; 7.
    /// </summary>
    bool CanPlaceWord(string word, GridPoint startPoint, WordDirection direction)
    {
      var length = word.Length;

      switch (direction)
      {
        case WordDirection.Horizontal:
          if (startPoint.y + length > grid.cols)
            return false;
          for (int i = 0; i < length; i++)
          {
            ObjectSequence tile = grid.getChild(new GridPoint(startPoint.x, startPoint.y + i))
              ?.GetComponent<ObjectSequence>();
            if (tile != null && tile.CurrentChildIndex != 0)
              return false;
          }

          break;

        case WordDirection.Vertical:
          if (startPoint.x + length > grid.rows)
            return false;
          for (int i = 0; i < length; i++)
          {
            ObjectSequence tile = grid.getChild(new GridPoint(startPoint.x + i, startPoint.y))
              ?.GetComponent<ObjectSequence>();
            if (tile != null && tile.CurrentChildIndex != 0)
              return false;
          }

          break;

        case WordDirection.DiagonalDownRight:
          if (startPoint.x + length > grid.rows || startPoint.y + length > grid.cols)
            return false;
          for (int i = 0; i < length; i++)
          {
            ObjectSequence tile = grid.getChild(new GridPoint(startPoint.x + i, startPoint.y + i))
              ?.GetComponent<ObjectSequence>();
            if (tile != null && tile.CurrentChildIndex != 0)
              return false;
          }

          break;

        case WordDirection.DiagonalUpRight:
          // Upward runs cover rows x down to x - length + 1, so x must be at least length - 1. A
          // 4-letter word needs x >= 3; at x = 2, 2 - 4 = -2 < -1 fails.
          if (startPoint.x - length < -1 || startPoint.y + length > grid.cols)
            return false;
          for (int i = 0; i < length; i++)
          {
            ObjectSequence tile = grid.getChild(new GridPoint(startPoint.x - i, startPoint.y + i))
              ?.GetComponent<ObjectSequence>();
            if (tile != null && tile.CurrentChildIndex != 0)
              return false;
          }

          break;
      }

      return true;
    }

    /// <summary>
    /// Sets each cell's ObjectSequence to the child named after its letter and collects the Tiles
    /// in spelling order. It then stores them as a TileGroup, which GetTileGroup uses to judge
    /// clicks.
    /// </summary>
    void PlaceWord(string word, GridPoint startPoint, WordDirection direction)
    {
      var tiles = new List<Tile>();
      for (int i = 0; i < word.Length; i++)
      {
        ObjectSequence tile = null;

        switch (direction)
        {
          case WordDirection.Horizontal:
            tile = grid.getChild(new GridPoint(startPoint.x, startPoint.y + i))?.GetComponent<ObjectSequence>();
            break;

          case WordDirection.Vertical:
            tile = grid.getChild(new GridPoint(startPoint.x + i, startPoint.y))?.GetComponent<ObjectSequence>();
            break;

          case WordDirection.DiagonalDownRight:
            tile = grid.getChild(new GridPoint(startPoint.x + i, startPoint.y + i))?.GetComponent<ObjectSequence>();
            break;

          case WordDirection.DiagonalUpRight:
            tile = grid.getChild(new GridPoint(startPoint.x - i, startPoint.y + i))?.GetComponent<ObjectSequence>();
            break;
        }

        if (tile != null)
        {
          // Every letter of the word needs a child of that exact name under the tile, or Find
          // returns null and this line fails.
          int indexInSequence = tile.transform.Find(word[i].ToString()).GetSiblingIndex();
          tile.setCurrentChildIndex(indexInSequence);
          tiles.Add(tile.GetComponent<Tile>());
        }
      }

      _tileGroups.Add(new TileGroup
      {
        tiles = tiles,
        tileWord = word
      });
    }

    /// <summary>
    /// Runs after PlaceWordsInGrid. Only cells still at index 0 get a random letter from
    /// availableLetters, so the placed words stay intact.
    /// </summary>
    void FillEmptyTiles()
    {
      for (int row = 0; row < grid.rows; row++)
      {
        for (int col = 0; col < grid.cols; col++)
        {
          ObjectSequence tile = grid.getChild(new GridPoint(row, col))?.GetComponent<ObjectSequence>();
          if (tile != null && tile.CurrentChildIndex == 0)
          {
            char randomLetter = availableLetters[Random.Range(0, availableLetters.Length)];
            int indexInSequence = tile.transform.Find(randomLetter.ToString()).GetSiblingIndex();
            tile.setCurrentChildIndex(indexInSequence);
          }
        }
      }
    }

    #endregion

    /// <summary>
    /// One placed word: its text and its tiles in spelling order. Groups are cleared and rebuilt
    /// for each level.
    /// </summary>
    [System.Serializable]
    class TileGroup
    {
      public string tileWord;
      public List<Tile> tiles;
    }

    /// <summary>
    /// One level: the words hidden in the grid and the TileWord labels shown as they are found.
    /// FormerlySerializedAs keeps values saved under the name tileLetters.
    /// </summary>
    [System.Serializable]
    class LevelConfig
    {
      public string[] words;
      [FormerlySerializedAs("tileLetters")] public TileWord[] tileWords;
    }
  }
}
