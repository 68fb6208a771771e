# Stand-in for the player's assisting program, not a real one: UserScriptRunner starts it
# (setting_execpath.txt: /bin/sh, setting_assistpath.txt: this file) and writes it every frame
# from the server, one a line. On each own-units frame ("x_y_N_r,c+alive+cooldown+dir_...") it
# shows the turn count as a Text and each own unit's cooldown as an sqText on its square. It gives
# no orders: the player does.
turn=0
shown=""
while IFS= read -r frame; do
    case "$frame" in
        *+*)
            turn=$((turn + 1))
            [ "$turn" -gt 1 ] && echo "1,rmText"
            echo "1,Text,-500,300,Turn $turn,#FFFF00,20"
            for id in $shown; do echo "$id,rmsqText"; done
            shown=""
            id=10
            IFS=_
            set -- $frame
            IFS=' '
            shift 3
            for unit in "$@"; do
                rest=${unit#*+}
                rest=${rest#*+}
                echo "$id,sqText,${unit%%+*},${rest%%+*},#00FF00,1"
                shown="$shown $id"
                id=$((id + 1))
            done
            ;;
    esac
done
