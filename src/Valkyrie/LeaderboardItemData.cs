/*
 * Fills one leaderboard row with rank, name, score, kills, deaths, a ready mark and an avatar,
 * colored with the player's color. The PhotonPlayer overload also detects the local player and may
 * load an avatar from a URL, then hands over to the name overload. The name overload writes the
 * values, recomputes the rank through LeaderboardController and ends in UpdateNameText. The avatar
 * is set at most once per row, from the URL or else from the hero of the row's swarm group. The
 * first-placed row and the local player's row also get outlines in a darker shade of the color.
 */
using UnityEngine;
using UnityEngine.UI;
using Valkyrie.VPaint;

namespace Valkyrie
{
    public class LeaderboardItemData : MonoBehaviour
    {
        [SerializeField]
        Text nameText;
        [SerializeField]
        Text scoreText;
        [SerializeField]
        Text rankText;
        [SerializeField]
        Text killsText;
        [SerializeField]
        Text deathsText;
        [SerializeField]
        Text scoreAttachmentText;
        [SerializeField]
        Image avatarImage;
        [SerializeField]
        Image readyImage;

        public int Id;
        public string Name;
        public int Score;
        private Color playerColor;
        private bool isOwnPlayer;
        /// <summary>
        /// -1 means no known rank and is shown as '-.' in place of a number.
        /// </summary>
        private int currentPlace = -1;
        private bool isAvatarSet = false;

        /// <summary>
        /// Stores the place and redraws the rank and name, since UpdateNameText writes the rank.
        /// </summary>
        public void SetPlace(int i)
        {
            this.currentPlace = i;
            // update name, because name has the place
            UpdateNameText(Name);
        }

        public void SetLeaderboardItemData(PhotonPlayer player, PlayerScore score, Color color, string avatarURL = "")
        {
            // The row counts as the local player's when its Photon ID matches
            // PhotonNetwork.player's ID.
            isOwnPlayer = (player.ID == PhotonNetwork.player.ID);

            Id = player.ID;
            currentPlace = LeaderboardController.Instance.CalcCurrentPlayerRank(Id);
            playerColor = color;
            nameText.color = color;
            scoreText.color = color;

            if (readyImage != null)
            {
                // Only a status of 1 shows the ready image; any other value hides it.
                readyImage.enabled = (score.Status == 1);
            }

            // The URL image loads in a coroutine on this component, and isAvatarSet stays true
            // afterwards, so later calls never load a different URL.
            if (avatarImage != null && !isAvatarSet)
            {
                if (!string.IsNullOrEmpty(avatarURL))
                {
                    StartCoroutine(Helpers.LoadImage(avatarImage, avatarURL));
                    isAvatarSet = true;
                }
            }

            SetLeaderboardItemData(player.name, score, playerColor);
        }

        public void SetLeaderboardItemData(string name, PlayerScore score, Color color)
        {
            if (avatarImage != null && !isAvatarSet)
            {
                // Only hero ids 100, 101 and 102 have an icon here; for any other hero, or when no
                // group matches, isAvatarSet stays false and the lookup repeats on the next
                // update.
                foreach (var swarmGroupController in SwarmsController.Instance.GetAllSwarmGroups())
                {
                    if (swarmGroupController.GetGroupId() == score.SwarmGroupID)
                    {
                        if (swarmGroupController.GetHero() != null)
                        {
                            if (swarmGroupController.HeroId == 102)
                            {
                                avatarImage.sprite = Resources.Load<Sprite>("HeroIcons/Bjoern_small");
                                isAvatarSet = true;
                            }
                            if (swarmGroupController.HeroId == 101)
                            {
                                avatarImage.sprite = Resources.Load<Sprite>("HeroIcons/Mjoelnar_small");
                                isAvatarSet = true;
                            }
                            if (swarmGroupController.HeroId == 100)
                            {
                                avatarImage.sprite = Resources.Load<Sprite>("HeroIcons/Nurgim_small");
                                isAvatarSet = true;
                            }
                        }
                    }
                }
            }

            Name = name;
            Score = score.Score;
            // note: we only set the color if it is a valid color
            // for ai's we set aihelper.color in lb controller --> can result in an invalid (alpha 0) color
            if (color.a > 0.5f)
                playerColor = color;
            // Recomputed from the stored Id on every update.
            currentPlace = LeaderboardController.Instance.CalcCurrentPlayerRank(Id);

            scoreText.text = score.Score.ToString();
            if (readyImage != null)
            {
                readyImage.enabled = (score.Status == 1);
            }
            if (killsText != null)
            {
                killsText.text = score.Kills.ToString();
            }
            if (deathsText != null)
            {
                deathsText.text = score.Deaths.ToString();
            }

            if (currentPlace == 1 || isOwnPlayer)
            {
                nameText.color = playerColor;
                scoreText.color = playerColor;

                // White rows get no outline change; otherwise the outline color is the player
                // color with its b value lowered by 0.5, e.g. 0.9 becomes 0.4, and each outlined
                // text needs an Outline component.
                if (playerColor != Color.white)
                {
                    HSBColor color2 = new HSBColor(playerColor);
                    color2.b -= 0.5f;

                    nameText.gameObject.GetComponent<Outline>().effectColor = color2.ToColor();
                    scoreText.gameObject.GetComponent<Outline>().effectColor = color2.ToColor();

                    if (rankText != null)
                        rankText.gameObject.GetComponent<Outline>().effectColor = color2.ToColor();

                    if (killsText != null)
                        killsText.gameObject.GetComponent<Outline>().effectColor = color2.ToColor();

                    if (deathsText != null)
                        deathsText.gameObject.GetComponent<Outline>().effectColor = color2.ToColor();

                    if (scoreAttachmentText != null)
                        scoreAttachmentText.gameObject.GetComponent<Outline>().effectColor = color2.ToColor();
                }

            }
            else
            {
                nameText.color = new Color(1, 1, 1, 1);
                scoreText.color = new Color(1, 1, 1, 1);
            }
            UpdateNameText(name);
        }

        /// <summary>
        /// With no separate rank label the rank is prefixed to the name, e.g. place 3 gives '3. '
        /// plus the name; with one, the rank goes to rankText and the name stands alone.
        /// </summary>
        private void UpdateNameText(string name)
        {
            if (currentPlace == -1)
            {
                if (rankText == null)
                {
                    nameText.text = "-. " + name;
                }
                else
                {
                    rankText.text = "-.";
                    nameText.text = name;
                }
            }
            else
            {
                if (rankText == null)
                {
                    nameText.text = currentPlace + ". " + name;
                }
                else
                {
                    rankText.text = currentPlace + ".";
                    nameText.text = name;
                }
            }
            // Every present label ends up in playerColor, so the last color kept by the update
            // decides the row's text color.
            if (rankText != null)
            {
                rankText.color = playerColor;
            }
            if (killsText != null)
            {
                killsText.color = playerColor;
            }
            if (deathsText != null)
            {
                deathsText.color = playerColor;
            }
            if (scoreAttachmentText != null)
            {
                scoreAttachmentText.color = playerColor;
            }

            scoreText.color = playerColor;
            nameText.color = playerColor;
        }

    }


}
