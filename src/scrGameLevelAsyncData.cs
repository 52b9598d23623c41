/*
 * Holds the state of a two-player turn-based match and converts it to one comma-separated line and
 * back. Serialize writes 14 fixed header fields, then a target count with eight fields per target,
 * then a turn count with turn records whose length depends on each lives array. Deserialize walks
 * the same positions with one running index, so the two methods must change together. The
 * MonoBehaviour holds one instance next to scene settings and looks up the game manager in Start.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]

public class GameLevelAsyncData {
    public string matchId;
    public string levelToLoadObjectPath; 	// path of game level to load
    public int currPlayerIndex;						//1 or 0
    public int currTurn;
    public string[] playerNames; // 2
    public string[] playerIds; // 2
    public int[] playerScores; // 2
    public int[] weaponUpgradesPlayer1; 	// indexes of name of weapon upgrade models: 2
    public int[] weaponUpgradesPlayer2; 	// indexes of name of weapon upgrade models: 2
    public AsyncDestructibleObject[] targets; 	// all available targets
    public List<AsyncTurnState> gameTurns;					// recorded turns
    
    /// <summary>
    /// Each array gets two slots because Serialize and Deserialize index [0] and [1] directly, and
    /// Deserialize writes into these arrays in place instead of replacing them.
    /// </summary>
    public GameLevelAsyncData() {
        playerNames = new string[]{"Player 1","Player 2"};
        playerIds = new string[]{"1111","2222"};
        playerScores = new int[]{-99,-99};
        weaponUpgradesPlayer1 = new int[]{-99,-99};
        weaponUpgradesPlayer2 = new int[]{-99,-99};
        gameTurns = new List<AsyncTurnState>();
    }
    
    private string b2s(bool v) { return v ? "1" : "0"; }
    /// <summary>
    /// Any string other than "1" reads as false.
    /// </summary>
    private bool s2b(string v) { return v == "1"; }
    
    /// <summary>
    /// Floats are stored as whole hundredths, so 1.234 becomes 123.4, rounds to "123", and reads
    /// back as 1.23; digits past the second decimal are lost.
    /// </summary>
    private string f2s(float v) { return "" + Mathf.RoundToInt(v*100); }
    private float s2f(string v) { return float.Parse(v) * 0.01f; }
    
    private string i2s(int v) { return "" + v; }
    private int s2i(string v) { return int.Parse(v); }
    
    /// <summary>
    /// Text holding a comma or a quote is written in quotes with each quote doubled, as in CSV;
    /// other text is written as it is.
    /// </summary>
    private string t2s(string v) { return (v != null && (v.Contains(",") || v.Contains("\""))) ? "\"" + v.Replace("\"", "\"\"") + "\"" : v; }
    
    /// <summary>
    /// Splits at the commas outside quotes; a field that starts with a quote runs to its closing
    /// quote, and two quotes inside it stand for one. Quotes that t2s cannot have written mean
    /// data from before quoting, which is split at every comma as it was written.
    /// </summary>
    private string[] split(string s) {
        List<string> fields = new List<string>();
        System.Text.StringBuilder field = new System.Text.StringBuilder();
        bool quoted = false;
        // Example: a,"b,c",d gives the fields a, b,c and d, because the comma inside the quotes is
        // kept as text.
        for(int i=0; i<s.Length; i++) {
            if(quoted) {
                // Inside quotes, a doubled quote is one literal quote. A single quote must be
                // followed by a comma or the end of the input; anything else falls back to a plain
                // split.
                if(s[i] != '"') field.Append(s[i]);
                else if(i+1 < s.Length && s[i+1] == '"') { field.Append('"'); i++; }
                else if(i+1 < s.Length && s[i+1] != ',') return s.Split(',');
                else quoted = false;
            }
            else if(s[i] == ',') { fields.Add(field.ToString()); field.Length = 0; }
            else if(s[i] == '"' && (i == 0 || s[i-1] == ',')) quoted = true;
            else field.Append(s[i]);
        }
        // An opening quote with no closing quote also falls back to splitting at every comma.
        if(quoted) return s.Split(',');
        // The last field has no comma after it, so it is added here; an empty input yields one
        // empty field.
        fields.Add(field.ToString());
        return fields.ToArray();
    }
    
    /// <summary>
    /// The check rejects a negative count or a count that cannot fit in the fields left after the
    /// count field. Example: with 20 fields, a count at index 10 and 8 fields per item, at most
    /// (20-10-1)/8 = 1 item is allowed. For turns, 10 is the size of a record with no lives
    /// entries.
    /// </summary>
    private int readCount(string[] fields, int index, int fieldsPerItem) {
        int count = s2i(fields[index]);
        if (count < 0 || count > (fields.Length - index - 1) / fieldsPerItem) {
            throw new System.FormatException("Item count does not match the serialized data.");
        }
        return count;
    }
    
    /// <summary>
    /// Field order here must match Deserialize exactly, since reading is purely positional. Text
    /// fields go through t2s, so a comma inside matchId, the level path, a name, an id or a weapon
    /// name stays in its field.
    /// </summary>
    public string Serialize() {
        string str = "";
        string sep = ",";
        
        // The header order is match id, level path, current player, current turn, the two names,
        // then the two ids.
        str += t2s(matchId) + sep + t2s(levelToLoadObjectPath) + sep + i2s(currPlayerIndex) + sep + i2s(currTurn) + sep;
        str += t2s(playerNames[0]) + sep + t2s(playerNames[1]) + sep + t2s(playerIds[0]) + sep + t2s(playerIds[1]) + sep;
        str += i2s(weaponUpgradesPlayer1[0]) + sep + i2s(weaponUpgradesPlayer1[1]) + sep;
        str += i2s(weaponUpgradesPlayer2[0]) + sep + i2s(weaponUpgradesPlayer2[1]) + sep;
        // Upgrade indexes come before scores here, and Deserialize reads them in that order.
        str += i2s(playerScores[0]) + sep + i2s(playerScores[1]);
        
        str += sep + targets.Length; 
        
        foreach(AsyncDestructibleObject target in targets) {
            str += sep + t2s(target.name);
            str += sep + f2s(target.position.x) + sep + f2s(target.position.y) + sep + f2s(target.position.z);
            str += sep + f2s(target.rotation.x) + sep + f2s(target.rotation.y) + sep + f2s(target.rotation.z);
            str += sep + i2s(target.lives);  
        }
        
        str += sep + gameTurns.Count;
        
        foreach(AsyncTurnState ts in gameTurns) {
            str += sep + i2s(ts.playerIndex);
            str += sep + i2s(ts.turn);
            str += sep + i2s(ts.playerScore);
            str += sep + t2s(ts.weaponNameUsed);
            str += sep + f2s(ts.weaponForward.x) + sep + f2s(ts.weaponForward.y) + sep + f2s(ts.weaponForward.z);
            str += sep + f2s(ts.weaponStrength);
            // The lives length is written before its entries so the reader knows how many follow.
            str += sep + ts.lives.Length; 
            foreach(int shieldPoints in ts.lives) {
                str += sep + i2s(shieldPoints);
            }
            str += sep + i2s(ts.projectileType);
        }          
        
        return str;        
    }    

    public void Deserialize(string s) {
        int index = 0;
        string[] fields = split(s);
        
        // Every read advances index by one. A malformed number or count throws partway through,
        // after the earlier fields have already been overwritten.
        matchId = fields[index]; index++;
        levelToLoadObjectPath = fields[index]; index++;
        currPlayerIndex = s2i(fields[index]); index++;
        currTurn = s2i(fields[index]); index++;
        playerNames[0] = fields[index]; index++;
        playerNames[1] = fields[index]; index++;
        playerIds[0] = fields[index]; index++;
        playerIds[1] = fields[index]; index++;
        weaponUpgradesPlayer1[0] = s2i(fields[index]); index++;
        weaponUpgradesPlayer1[1] = s2i(fields[index]); index++;
        weaponUpgradesPlayer2[0] = s2i(fields[index]); index++;
        weaponUpgradesPlayer2[1] = s2i(fields[index]); index++;
        playerScores[0] = s2i(fields[index]); index++;
        playerScores[1] = s2i(fields[index]); index++;
        
        // readCount reads the count at index, and the index++ that follows then moves past it to
        // the first target field.
        targets = new AsyncDestructibleObject[ readCount(fields, index, 8) ]; index++;
        for(int i=0; i<targets.Length; i++) {
            targets[i] = new AsyncDestructibleObject();
            targets[i].name = fields[index]; index++;
            targets[i].position.x = s2f(fields[index]); index++;
            targets[i].position.y = s2f(fields[index]); index++;
            targets[i].position.z = s2f(fields[index]); index++; 
			targets[i].rotation.x = s2f(fields[index]); index++;
			targets[i].rotation.y = s2f(fields[index]); index++;
			targets[i].rotation.z = s2f(fields[index]); index++; 
            targets[i].lives = s2i(fields[index]); index++;	
			// The scene object link is not part of the text, so it starts out empty after loading.
			targets[i].gameObject = null;	
        }          
        
        gameTurns = new List<AsyncTurnState>();
        // index++ passes the count position and then advances, which has the same effect as the
        // separate increment used for targets.
        int gameTurnsLen = readCount(fields, index++, 10);        
        for(int i=0; i<gameTurnsLen; i++) {
            gameTurns.Add(new AsyncTurnState());
            gameTurns[i].playerIndex = s2i(fields[index]); index++;            
            gameTurns[i].turn = s2i(fields[index]); index++;
            gameTurns[i].playerScore = s2i(fields[index]); index++;
            // Text fields come from split already unquoted, so they need no conversion.
            gameTurns[i].weaponNameUsed = fields[index]; index++;
            gameTurns[i].weaponForward.x = s2f(fields[index]); index++;
            gameTurns[i].weaponForward.y = s2f(fields[index]); index++;
            gameTurns[i].weaponForward.z = s2f(fields[index]); index++;
            gameTurns[i].weaponStrength = s2f(fields[index]); index++;
            // A turn's lives count is checked against the remaining fields before its array is
            // allocated.
            gameTurns[i].lives = new int[readCount(fields, index, 1)]; index++;
            for(int j=0; j<gameTurns[i].lives.Length; j++) {
                gameTurns[i].lives[j] = s2i(fields[index]); index++;
            }                
            gameTurns[i].projectileType = s2i(fields[index]); index++;
        }
    }            
}

/// <summary>
/// Pairs the scene name, the upgrade setting and the turn limit with one match data object, which
/// can be set up in the inspector because that type is Serializable.
/// </summary>
public class scrGameLevelAsyncData : MonoBehaviour {
    public string sceneToLoad;
    public bool sameWeaponModelUpgrades					= false;
    public int maxTurns;

    public GameLevelAsyncData gameData;
    
    protected scrGameManager gameManager;
            
    // Use this for initialization
    void Start () {
        // Takes the first scrGameManager found in the scene; gameManager stays null if there is
        // none.
        gameManager = GameObject.FindObjectOfType(typeof(scrGameManager)) as scrGameManager;
    }

    // Update is called once per frame
    void Update () {

    }
    
    void OnEnable() {
        
    }      
}
