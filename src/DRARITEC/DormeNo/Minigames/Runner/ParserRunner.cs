/*
 * Builds the runner track from a JSON resource and lays it out segment by segment. On Awake,
 * LoadAllSegments turns every segment entry into a hidden Segment object with its decor,
 * obstacles, coins and AI path. It also records each segment name as free under its difficulty in
 * DifficultyRunner. LoadScene lays a run of segments end to end, and ReloadSegment drops the first
 * one and lays a new one after the last, so _segments holds the laid segments in track order.
 * ReloadScene frees every segment and lays the track again from x 0. PathRunner and CellPath hold
 * the per-cell path that the AI is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRARITEC.Generic.Monads;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DRARITEC.DormeNo.Minigames.Runner
{
	public class ParserRunner : MonoBehaviour
	{
		/// <summary>
		/// Number of segments laid by LoadScene; ReloadSegment keeps the count by laying one for
		/// each it removes.
		/// </summary>
		[SerializeField] private int _countLoadSegment = 0;
		[SerializeField] private RunnerController _runnerController = null;
		[SerializeField] private DifficultyRunner _difficultyRunner = null;
		/// <summary>
		/// Chance, from 0 to 1, that LoadSegment picks among free segments sharing the last laid
		/// decor rather than among those that do not.
		/// </summary>
		[Range(0f,1f)] [SerializeField] private float _procDecorSegment = 0;
		[SerializeField] private GameObject _segmentPrefab = null;
		[SerializeField] private GameObject _coinPrefab = null;
		/// <summary>
		/// Obstacle prefabs, looked up by exact name from the Track entries.
		/// </summary>
		[SerializeField] private List<GameObject> _obstaclesGO = new List<GameObject>();
		/// <summary>
		/// Decor prefabs; a segment gets those whose name starts with its Décor value.
		/// </summary>
		[SerializeField] private List<GameObject> _segmentsGO = new List<GameObject>();

		/// <summary>
		/// Количество монет в дуге
		/// </summary>
		[Header("Количество монет в дуге")]
		[SerializeField] private int _curveCoinCount = 6;

	    /// <summary>
	    /// Максимальная высота дуги относительно уровня стандартной монеты
	    /// </summary>
	    [Header("Максимальная высота дуги относительно уровня стандартной монеты")]
		[SerializeField] private float _curveMaxHeight = 1f;

		/// <summary>
		/// Коэфициент растягиваемости дуги от сложности
		/// </summary>
		[Header("Коэфициент растягиваемости дуги от сложности")]
		[Tooltip("1.0 - одна ячейка, 2.0 - две")]
		[SerializeField] private List<float> _difficultyStep = new List<float> { 1f, 1f, 1.5f, 2f };

		/// <summary>
		/// Shape of the jump-coin arc: sampled from 0 to 1 across the arc, scaled by
		/// _curveMaxHeight and added to the ground height.
		/// </summary>
		[SerializeField] private StorableAnimationCurve _moneyCurve = null;
		private AnimationCurve _MoneyCurve { get { return _moneyCurve.Curve; } }

		/// <summary>
		/// Length in world units of one decor tile; a segment gets one tile per 12 cells.
		/// </summary>
		private const int LenghtSegment = 36;
		/// <summary>
		/// Height every cell of a height map starts from, before terraces raise it.
		/// </summary>
		private const float MinHeight = 1f;
		/// <summary>
		/// Laid segments in track order; index 0 is the oldest and is removed first by
		/// ReloadSegment.
		/// </summary>
		private List<Segment> _segments = null;
		/// <summary>
		/// X where the next laid segment starts; each laid segment advances it by its length in
		/// world units.
		/// </summary>
		private float _segmentPosX = 0;
		/// <summary>
		/// Every parsed segment object, hidden until laid, keyed by its segment name.
		/// </summary>
		private Dictionary<string, GameObject> _segmentsScene = null;
		/// <summary>
		/// Decor of the last laid segment with the word Decor removed, matched against segment
		/// names when picking the next one.
		/// </summary>
		private string _lastDecor = string.Empty;
		/// <summary>
		/// Raised with the next segment's path and x for the AI, or with null and 0 to reset it.
		/// </summary>
		public event Action<PathRunner, int> OnUpdatePathAi;

		public MiniGame TypeRunner { get { return _runnerController.TypeRunner; } }

		/// <summary>
		/// Функция возвращяет позицию сегмента в пространстве зная индекс
		/// </summary>
		/// <param name="index">Индекс</param>
		/// <returns>Позиция сегмента</returns>
		public float GetPosSegment(int index)
		{
			// PositonX is the x where that segment ends, set when it is laid, so index 0 gives the
			// point the player must pass before the track moves on.
			return _segments[index].PositonX;
		}

		private void Awake()
		{
			// Both collections must exist before LoadAllSegments fills them.
			_segments = new List<Segment>();
			_segmentsScene = new Dictionary<string, GameObject>();
			LoadAllSegments();
		}

		#region Parse
		private void LoadAllSegments()
		{
			// The Yara runner reads the Hill resource and every other runner reads Cave; the text
			// is a JSON array of entries.
			string nameFile = TypeRunner == MiniGame.Runner_Yara ? "Hill" : "Cave";
			JArray segments = JArray.Parse((Resources.Load(nameFile) as TextAsset).text);
			List<float> timeList = new List<float>();
			List<float> speedList = new List<float>();
			foreach (JToken segment in segments)
			{
				// Entries without a Name hold the per-difficulty Time or Speed lists. They must
				// come before any segment, because a new difficulty reads its values from these
				// lists by its number.
				if (segment["Name"] == null)
				{
					// An entry counts as Time if its text mentions Time anywhere; otherwise it
					// counts as Speed.
					if (segment.ToString().Contains("Time"))
					{
						SpeedTimeParse(timeList, JArray.Parse(segment["Time"].ToString()));
					}
					else
					{
						SpeedTimeParse(speedList, JArray.Parse(segment["Speed"].ToString()));
					}
					continue;
				}

				string name = segment["Name"].ToString();
				int difficulty = int.Parse(segment["Difficulty"].ToString());
				// Segments are grouped by difficulty and start free (false). The first segment of
				// a difficulty creates it with the values at that index, e.g. difficulty 2 takes
				// timeList[2] and speedList[2]. Dictionary.Add throws on a duplicate name within
				// one difficulty.
				if (_difficultyRunner.Difficulty.ContainsKey(difficulty))
				{
					_difficultyRunner.Difficulty[difficulty].segments.Add(name, false);
				}
				else
				{
					Difficulty addDifficulty = new Difficulty
					{
						time = timeList[difficulty],
						koeffSpeed = speedList[difficulty]
					};
					addDifficulty.segments.Add(name, false);
					_difficultyRunner.AddDifficulty(difficulty, addDifficulty);
				}

				// Each segment gets its own object under this transform, named after the segment
				// so _segmentsScene and the difficulty pool can find it.
				GameObject goSegment = Instantiate(_segmentPrefab, transform);
				goSegment.name = name;
				Segment seg = goSegment.GetComponent<Segment>();
				seg.Length = int.Parse(segment["Length"].ToString());
				seg.Decor = segment["Décor"].ToString();
				seg.Difficulty = difficulty;

				// One decor tile per 12 cells, each shifted 36 units along x: a 36-cell segment
				// gets three tiles at x 0, 36 and 72. Integer division drops a remainder, so 30
				// cells give two.
				for (int i = 0; i < seg.Length / 12; i++)
				{
					List<GameObject> decors = _segmentsGO.FindAll(s => s.name.StartsWith(seg.Decor));
					seg.decorController.CreateDecors(decors.Count);
					int index = 0;
					
					foreach(GameObject decor in decors)
					{
						GameObject goDecor = Instantiate(decor, seg.decorController.transform);
						goDecor.transform.localPosition = new Vector3(i * LenghtSegment, 0,0);
						seg.decorController.AddDecor(index, goDecor);
						index++;
					}
				}

				// Ground height under each cell of the three tracks, so coins are raised over
				// terraces placed among the obstacles.
				Dictionary<int, List<float>> heightMap = CreateDefaultHeightMap(seg.Length);

				// Track holds one array per track; each item is a one-property object mapping an
				// obstacle prefab name to its cell index.
				JArray jTracks = JArray.Parse(segment["Track"].ToString());
				for (int numberTrack = 0; numberTrack < jTracks.Count; numberTrack++)
				{
					JArray jObstacles = JArray.Parse(jTracks[numberTrack].ToString());
					for (int numberObstacles = 0; numberObstacles < jObstacles.Count; numberObstacles++)
					{
						JObject jObj = JObject.Parse(jObstacles[numberObstacles].ToString());
						string jName = jObj.Properties().ToArray()[0].Name;
						int jPosition = int.Parse(jObj[jName].ToString());
						GameObject go = Instantiate(_obstaclesGO.Find(o => o.name == jName), seg.obstacles.transform);
						UpdateHeightMap(heightMap, jName, numberTrack, jPosition);

						// X is the cell index times the cell length from _segmentPosX, which is
						// still 0 while Awake parses. Z puts track 1 on the centre line, track 0
						// one lane toward +z and track 2 one lane toward -z.
						go.transform.position = new Vector3(_segmentPosX + jPosition * _runnerController.SizeCell.x, 0, -(numberTrack - 1) * _runnerController.SizeCell.y);
					}
				}

				// Coins are read after all obstacles, so the height map is complete when each coin
				// takes its height.
				JArray jCoins = JArray.Parse(segment["Coins"].ToString());
				for (int numberTrack = 0; numberTrack < jCoins.Count; numberTrack++)
				{
					JArray jcoin = JArray.Parse(jCoins[numberTrack].ToString());
					for (int numberObstacles = 0; numberObstacles < jcoin.Count; numberObstacles++)
					{
						JObject jObj = JObject.Parse(jcoin[numberObstacles].ToString());
						string jName = jObj.Properties().ToArray()[0].Name;
						int jPosition = int.Parse(jObj[jName].ToString());
						CreateCoin(jName, jPosition, numberTrack, seg, jCoins, heightMap);
					}
				}

				// Path holds rows; each item maps a one-character cell type to a cell index, and
				// the row number is stored as the cell's track.
				JArray jPath = JArray.Parse(segment["Path"].ToString());

				PathRunner path = new PathRunner(seg.Length,name);
				for (int numberRow = 0; numberRow < jPath.Count; numberRow++)
				{
					JArray jRowCellPath = JArray.Parse(jPath[numberRow].ToString());
					for (int numberCell = 0; numberCell < jRowCellPath.Count; numberCell++)
					{
						JObject jObj = JObject.Parse(jRowCellPath[numberCell].ToString());

						string jName = jObj.Properties().ToArray()[0].Name;
						
						string jPosition = JToken.Parse(jObj.ToString())[jName].ToString();
						// char.Parse needs the property name to be exactly one character, and the
						// cell index must be below the segment length.
						path.SetCellPath(int.Parse(jPosition), char.Parse(jName), numberRow);
					}
				}

				seg.SetPath(path);
				// Parsed segments stay hidden until LoadSegment or LoadTutorial lays them;
				// Dictionary.Add throws if two segments share a name.
				goSegment.SetActive(false);
				_segmentsScene.Add(goSegment.name, goSegment);
			}
		}

		/// <summary>
		/// Three height lists, one each for tracks 0 to 2, each with one MinHeight entry per cell.
		/// </summary>
		private Dictionary<int, List<float>> CreateDefaultHeightMap(int segmentLength)
		{
			Dictionary<int, List<float>> heightMap = new Dictionary<int, List<float>>()
			{
				{0, new List<float>()},
				{1, new List<float>()},
				{2, new List<float>()},
			};

			heightMap.Values.ForEach(value =>
			{
				for (int i = 0; i < segmentLength; i++)
				{
					value.Add(MinHeight);
				}
			});

			return heightMap;
		}

		/// <summary>
		/// Raises cells under terrace obstacles. A Terrace1_2 or Terrace2_2 at cell 5 sets cells 5
		/// and 6 to 2.5. A TerraceUp1 at cell 5 sets cell 6 to 1.8 and, if its name contains _4,
		/// cells 7 and 8 to 2.5. Indices past the segment end throw.
		/// </summary>
		private void UpdateHeightMap(Dictionary<int, List<float>> heightMap, string elementName, int trackNumber, int objectPosition)
		{
			List<float> heightList = heightMap[trackNumber];
			if (elementName.Contains("Terrace1_2") || elementName.Contains("Terrace2_2"))
			{
				heightList[objectPosition] = 2.5f;
				heightList[objectPosition + 1] = 2.5f;
			}

			if (elementName.Contains("TerraceUp1"))
			{
				heightList[objectPosition + 1] = 1.8f;
				if (elementName.Contains("_4"))
				{
					heightList[objectPosition + 2] = 2.5f;
					heightList[objectPosition + 3] = 2.5f;
				}
			}
		}

		/// <summary>
		/// Handles one coin entry: Coins lays a single coin and CoinsJump lays an arc. Every entry,
		/// of any name, then gets bridging coins toward the neighbouring tracks.
		/// </summary>
		private void CreateCoin(String coinName, int coinPosition, int trackNumder, Segment seg, JArray jCoins, Dictionary<int, List<float>> heightMap)
		{
			float posX = GetCoinPositionX(coinPosition);
			float posZ = GetCoinPositionZ(trackNumder);
			float posY = heightMap[trackNumder][coinPosition];

			if (coinName == "Coins")
			{
				GameObject go = Instantiate(_coinPrefab, seg.coins.transform);
				go.transform.position = new Vector3(posX, 0, posZ);
				SetCoinHeight(go, posY);
			}
			else if (coinName == "CoinsJump")
			{
				// The arc step is the cell length split into _curveCoinCount parts and stretched
				// by difficulty. With cell length 3, 6 coins and factor 1.5, each step is 0.75.
				float stepX = _runnerController.SizeCell.x / _curveCoinCount;
				// seg.Difficulty holds the parsed difficulty here; LoadSegment sets it again when
				// the segment is laid.
				stepX *= _difficultyStep[seg.Difficulty];

				// The inclusive loop lays _curveCoinCount + 1 coins, starting at the coin's own
				// cell (the previous cell plus one cell length). With the numbers above that is 7
				// coins over 4.5 units, each raised by the curve at i / count.
				for (int i = 0; i <= _curveCoinCount; i++)
				{
					GameObject go = Instantiate(_coinPrefab, seg.coins.transform);
					go.transform.position = new Vector3(GetCoinPositionX(coinPosition - 1) + _runnerController.SizeCell.x + i * stepX, 0, posZ);
					SetCoinHeight(go, posY + _curveMaxHeight * _MoneyCurve.Evaluate((float)i / (float)_curveCoinCount));
				}
			}

			// Only tracks 0 to 2 exist, so track 2 skips the +1 neighbour and track 0 skips the -1
			// one.
			int otherTrackIndex = trackNumder + 1;
			if (otherTrackIndex != 3)
			{
				CreatAdjacentCoin(coinPosition, trackNumder, otherTrackIndex, jCoins, seg, posY);
			}

			otherTrackIndex = trackNumder - 1;
			if (otherTrackIndex >= 0)
			{
				CreatAdjacentCoin(coinPosition, trackNumder, otherTrackIndex, jCoins, seg, posY);
			}
		}

		/// <summary>
		/// For each coin on the neighbour track one cell ahead, adds a coin halfway between the two
		/// in x and z, at the source coin's height. For example, track 1 cell 4 and track 2 cell 5
		/// give a coin at cell 4.5, half a lane toward -z.
		/// </summary>
		private void CreatAdjacentCoin(int coinPosition, int trackNumder, int adjacentTrackNumber, JArray jCoins, Segment seg, float minHeight)
		{
			JArray anotherJArray = JArray.Parse(jCoins[adjacentTrackNumber].ToString());
			anotherJArray.ForEach(coinItem =>
			{
				JObject jObj = JObject.Parse(coinItem.ToString());
				string jName = jObj.Properties().ToArray()[0].Name;
				int jPosition = int.Parse(jObj[jName].ToString());

				if (jPosition - 1 == coinPosition)
				{
					float addCoinPosX = GetCoinPositionX(jPosition);
					float addCoinPosZ = GetCoinPositionZ(adjacentTrackNumber);

					float coinDeltaX = (addCoinPosX - GetCoinPositionX(coinPosition)) / 2;
					float coinDeltaZ = (addCoinPosZ - GetCoinPositionZ(trackNumder)) / 2;

					GameObject go = Instantiate(_coinPrefab, seg.coins.transform);
					go.transform.position = new Vector3(GetCoinPositionX(coinPosition) + coinDeltaX, 0,
					                                    GetCoinPositionZ(trackNumder) + coinDeltaZ);
					SetCoinHeight(go, minHeight);
				}
			});
		}

		private float GetCoinPositionX(int coinPosition)
		{
			return _segmentPosX + coinPosition * _runnerController.SizeCell.x;
		}

		/// <summary>
		/// Track 0 lies at +SizeCell.y, track 1 at 0 and track 2 at -SizeCell.y, matching obstacle
		/// placement.
		/// </summary>
		private float GetCoinPositionZ(int trackNumder)
		{
			return -(trackNumder - 1) * _runnerController.SizeCell.y;
		}

		/// <summary>
		/// The object is placed at y 0; the Coin component is given the height.
		/// </summary>
		private void SetCoinHeight(GameObject coin, float height)
		{
			var coinScript = coin.GetComponent<Coin>();
			coinScript.SetHeight(height);
		}

		#endregion

		/// <summary>
		/// Restarts the track from x 0: disables every laid segment, frees all names in every
		/// difficulty, then lays a fresh non-tutorial run.
		/// </summary>
		public void ReloadScene()
		{
			_lastDecor = string.Empty;
			_segmentPosX = 0;
			_difficultyRunner.ResetDifficulty();
			foreach(Segment seg in _segments)
			{
				seg.DisableSegment();
			}

			// Indexes difficulties as 0 to Count-1, so their numbers must run contiguously from 0.
			for (int i = 0; i < _difficultyRunner.Difficulty.Count; i++)
			{
				Difficulty value = _difficultyRunner.Difficulty[i];
				List<string> keys = value.segments.Keys.ToList();
				foreach (var key in keys)
				{
					value.segments[key] = false;
				}
			}

			_segments = new List<Segment>();
			LoadScene(false);
		}


		/// <summary>
		/// Appends values in order, so a value's position equals its difficulty number.
		/// </summary>
		private void SpeedTimeParse(List<float> list, JArray jArray)
		{
			foreach (var i in jArray)
			{
				list.Add(float.Parse(i.ToString()));
			}
		}

		/// <summary>
		/// Lays _countLoadSegment segments end to end from the current _segmentPosX, taking
		/// tutorial segments if asked.
		/// </summary>
		public void LoadScene(bool loadTutorial)
		{
			for (int i = 0; i < _countLoadSegment; i++)
			{
				if (loadTutorial)
				{
					LoadTutorial();
				}
				else
				{
					LoadSegment();
				}
			}
		}

		/// <summary>
		/// Перезагрузить первый сегмент на следующий
		/// </summary>
		public void ReloadSegment()
		{
			// Needs at least one laid segment. Copies made when a pool ran dry carry the (Clone)
			// suffix Unity adds on Instantiate and were never in a pool, so only originals are
			// freed.
			Segment removeSegment = _segments[0];
			if (!removeSegment.name.Contains("Clone"))
			{
				var diff = _difficultyRunner.Difficulty[removeSegment.Difficulty];
				diff.segments[removeSegment.name] = false;
			}
			_segments.RemoveAt(0);
			removeSegment.DisableSegment();
			LoadSegment();
		}

		/// <summary>
		/// Загружает сегмент
		/// </summary>
		private void LoadSegment()
		{
			// Candidates are free segments that share, or do not share, the last decor; if none,
			// every name is taken, and names already on the track are then dropped.
			var d = _difficultyRunner.Difficulty[_difficultyRunner.IndexDifficulty];
			List<string> keys = d.segments.Keys.ToList();

			// A roll below _procDecorSegment asks for names containing the last decor; otherwise
			// for names not containing it.
			float proc = UnityEngine.Random.Range(0f, 1f);
			List<string> decors = new List<string>();
			SetDecor(d.segments, decors,proc < _procDecorSegment);
			if (decors.Count == 0)
			{
				decors = new List<string>(keys);
			}

			foreach (string key in keys)
			{
				if (decors.Contains(key) && d.segments[key])
				{
					decors.Remove(key);
				}
			}

			// When every segment of the difficulty is on the track, a copy of a laid one (not the
			// last) is laid instead, given the parsed data Instantiate does not copy; copies are
			// destroyed, not pooled, when they leave the track.
			GameObject goSeg;
			if (decors.Count == 0)
			{
				Segment source = _segments[UnityEngine.Random.Range(0, _segments.Count - 1)];
				goSeg = Instantiate(source.gameObject, transform);
				Segment copy = goSeg.GetComponent<Segment>();
				copy.Length = source.Length;
				copy.Decor = source.Decor;
				copy.SetPath(source.GetPath());
			}
			else
			{
				string nameSegment = decors[UnityEngine.Random.Range(0, decors.Count)];
				// Stays marked in use until ReloadSegment or ReloadScene frees it.
				d.segments[nameSegment] = true;
				goSeg = _segmentsScene[nameSegment];
			}
			goSeg.SetActive(true);

			goSeg.transform.localPosition = new Vector3(_segmentPosX, 0, 0);

			Segment seg = goSeg.GetComponent<Segment>();
			_lastDecor = seg.Decor.Replace("Decor", string.Empty);
			// Advances by the segment's world length and stores its end: 36 cells of 3 units moves
			// the cursor from 0 to 108, so PositonX is 108.
			_segmentPosX += seg.Length * _runnerController.SizeCell.x;
			seg.PositonX = _segmentPosX;
			// Records the difficulty the segment was drawn from, so ReloadSegment frees it back to
			// that pool.
			seg.Difficulty = _difficultyRunner.IndexDifficulty;
			// Если текущая сложность 0, значит пришли из туториала. Нужно повысить сложность до первого реального уровня
			if (_difficultyRunner.IndexDifficulty == 0)
			{
				_difficultyRunner.IncrementDifficulty();
			}
			seg.decorController.EnableDecor();

			_segments.Add(seg);


		}

		/// <summary>
		/// Works like LoadSegment, but always draws from difficulty 0, always prefers the last
		/// decor, and takes the first candidate in dictionary order instead of a random one.
		/// </summary>
		private void LoadTutorial()
		{
			var d = _difficultyRunner.Difficulty[0];
			List<string> keys = d.segments.Keys.ToList();

			List<string> decors = new List<string>();
			SetDecor(d.segments, decors, true);
			if (decors.Count == 0)
			{
				decors = new List<string>(keys);
			}

			foreach (string key in keys)
			{
				if (decors.Contains(key) && d.segments[key])
				{
					decors.Remove(key);
				}
			}

			string nameSegment = decors[0];
			d.segments[nameSegment] = true;
			GameObject goSeg = _segmentsScene[nameSegment];
			goSeg.SetActive(true);

			goSeg.transform.localPosition = new Vector3(_segmentPosX, 0, 0);

			Segment seg = goSeg.GetComponent<Segment>();
			_lastDecor = seg.Decor.Replace("Decor", string.Empty);
			_segmentPosX += seg.Length * _runnerController.SizeCell.x;
			seg.PositonX = _segmentPosX;
			// Every tutorial segment is of difficulty 0, the pool it is freed back to.
			seg.Difficulty = 0;
			// Если текущая сложность 0, значит пришли из туториала. Нужно повысить сложность до первого реального уровня
			if (_difficultyRunner.IndexDifficulty == 0)
			{
				_difficultyRunner.IncrementDifficulty();
			}
			seg.decorController.EnableDecor();

			_segments.Add(seg);
		}

		/// <summary>
		/// Hides every obstacle of the first laid segment, found under its child named Obstacles;
		/// ResumeGame calls this before play continues.
		/// </summary>
		public void ClearObstacles()
		{
			Transform firstSegment = _segments[0].transform;
			Transform oGo = firstSegment.FindChild("Obstacles");
			foreach (Transform obj in oGo)
			{
				obj.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Adds each free name to decors when whether it contains _lastDecor equals isContains.
		/// </summary>
		private void SetDecor(Dictionary<string, bool> segments, ICollection<string> decors, bool isContains)
		{
			foreach (var item in segments)
			{
				if (item.Key.Contains(_lastDecor) == isContains && item.Value == false)
				{
					decors.Add(item.Key);
				}
			}
		}

		#region AI

		/// <summary>
		/// Обновляет путь для AI
		/// </summary>
		public void UpdatePathAi()
		{
			// Needs a subscriber and at least two laid segments. It sends the second segment's
			// path and its x truncated to an int.
			if (OnUpdatePathAi != null)
			{
				Segment seg = _segments[1].GetComponent<Segment>();
				OnUpdatePathAi(seg.GetPath(), (int)seg.transform.position.x);
			}
		}

		/// <summary>
		/// Сбрасывает AI
		/// </summary>
		public void ResetPathAi()
		{
			if (OnUpdatePathAi != null)
			{
				OnUpdatePathAi(null, 0);
			}
		}
		#endregion
	}

	/// <summary>
	/// Per-cell path of one segment for the AI, indexed by cell; cells never set stay null.
	/// </summary>
	public class PathRunner
	{
		/// <summary>
		/// Имя сегмента
		/// </summary>
		public string NameSegment { get; private set; }

		private CellPath[] _path = null;

		/// <summary>
		/// Конструктор объявляет размер пути
		/// </summary>
		/// <param name="lenth">Размер пути</param>
		/// <param name="name">Имя сегмента</param>
		public PathRunner(int lenth,string name)
		{
			NameSegment = name;
			_path = new CellPath[lenth];
		}

		/// <summary>
		/// Функция присваивает ячейку пути
		/// </summary>
		/// <param name="i">Индекс ячейки</param>
		/// <param name="type">Тип траектории</param>
		/// <param name="path">Дорожка</param>
		public void SetCellPath(int i,char type,int path)
		{
			_path[i] = new CellPath { type = type, path = path };
		}

		/// <summary>
		/// Функция возвращает необходимую ячейку пути
		/// </summary>
		/// <param name="i">Индекс ячейки</param>
		/// <returns>Ячейка</returns>
		public CellPath GetCellPath(int i)
		{
			// A negative index gives an empty cell (track 0, default char) instead of throwing; an
			// index at or past the length still throws.
			if (i < 0) return new CellPath();
			return _path[i];
		}
	}

	/// <summary>
	/// Класс ячейка пути
	/// </summary>
	public class CellPath
	{
		/// <summary>
		/// Дорожка
		/// </summary>
		public int path;

		/// <summary>
		/// Тип траектории
		/// </summary>
		public char type;
	}
}
