/*
 * Keeps an in-memory list of sound-effect records parsed from JSON and answers lookups by ID or by
 * bank. SFXController feeds it the parsed audio table at startup and then asks it for each bank's
 * records, so lookups find nothing until LoadSFXJSON has run.
 */
using LitJson;
using JalraTra.Core.Common;
using System.Collections.Generic;
using System.Linq;

public class AudioDataManager : Singleton<AudioDataManager>
{
    #region Protected Methods

    protected override void Init()
    {
        base.Init();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Linq First returns the earliest record with this ID and throws InvalidOperationException
    /// when none matches.
    /// </summary>
    public SFXAudioData GetSFXByKey(string key)
    {
        return _SoundEffectsDB.First(q => q.ID == key);
    }

    public List<SFXAudioData> GetSFXInBank(string bank)
    {
        return _SoundEffectsDB.Where(q => q.Bank == bank).ToList();
    }

    /// <summary>
    /// The header map is read from the SFX node before dataJSON is reassigned to its data array,
    /// and each row is then indexed by those column positions. Records are appended, so a second
    /// call adds duplicates.
    /// </summary>
    public void LoadSFXJSON(JsonData json)
    {
        JsonData dataJSON = null;
        if (Utils.GetJsonData(json, "SFX", out dataJSON))
        {
            Dictionary<string, int> headerMap = Utils.GetX2JSONHeaderMap(dataJSON);

            if (Utils.GetJsonData(dataJSON, "data", out dataJSON))
            {
                for (int d = 0; d < dataJSON.Count; d++)
                {
                    // IsLoop is false only for the exact string "OneHit"; any other Loop value,
                    // such as "Loop", gives true.
                    SFXAudioData sfxAudioData = new SFXAudioData()
                    {
                        ID = (string)dataJSON[d][headerMap["audio_id"]],
                        FileName = (string)dataJSON[d][headerMap["Filename"]],
                        Bank = (string)dataJSON[d][headerMap["Bank"]],
                        IsLoop = ((string)dataJSON[d][headerMap["Loop"]]) == "OneHit" ? false : true,
                    };

                    _SoundEffectsDB.Add(sfxAudioData);
                }
            }
        }
    }

    #endregion

    #region Public Types

    public class SFXAudioData
    {
        #region Public Fields
        
        public bool IsLoop;
        public string ID = string.Empty;
        public string FileName = string.Empty;
        public string Bank = string.Empty;

        #endregion
    }

    #endregion

    #region Private Fields

    private List<SFXAudioData> _SoundEffectsDB = new List<SFXAudioData>();

    #endregion
}
